/*
 * Wraps one native service object behind a pointer and exposes its settings as methods that each
 * pass the pointer, plus any int value, straight to a Module1 function. Instances can be recorded
 * in a process-wide list, which is created on first use under a lock and read back as a read-only
 * view. Dispose hands the pointer to Module1.fae, frees it and clears the field.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using System.Threading;

namespace CTEPDotNetLib
{
  public partial class Service : IDisposable
  {
    /// <summary>
    /// Stays null until the first addService call creates it under lockObj.
    /// </summary>
    private static List<Service> _services = null;
    private static object lockObj = new object();
    private IServiceListener _serviceListener;
    private IServiceNotificationsListener _serviceNotificationsListener;
    /// <summary>
    /// Owned by this instance; releaseUnmanagedService frees it and sets it back to null.
    /// </summary>
    private unsafe ect.UnmanagedService* _myService;

    /// <summary>
    /// Does nothing when no native service is held. fae receives the pointer before delete frees
    /// it, so it never sees freed memory, and the pointer is cleared so a second dispose frees
    /// nothing.
    /// </summary>
    private unsafe void releaseUnmanagedService()
    {
      ect.UnmanagedService* unmanagedServicePtr = this._myService;
      if (unmanagedServicePtr == null)
        return;
      Module1.fae(unmanagedServicePtr);
      Module1.delete(unmanagedServicePtr, 8U);
      this._myService = null;
    }

    /// <summary>
    /// Only forwards the pointer; unlike Dispose, it neither frees nor clears _myService.
    /// </summary>
    public unsafe void stopService()
    {
      Module1.fam(this._myService);
    }

    /// <summary>
    /// Each timeout setter and getter pair forwards to its own Module1 function, passing the value
    /// through unchanged with no range check here.
    /// </summary>
    public unsafe void setCardRecognitionTimeout(int timeout)
    {
      Module1.fau(this._myService, timeout);
    }

    public unsafe int cardRecognitionTimeout()
    {
      return Module1.fav(this._myService);
    }

    public unsafe void setCardInfoTrailingRequestTimeout(int timeout)
    {
      Module1.faw(this._myService, timeout);
    }

    public unsafe int cardInfoTrailingRequestTimeout()
    {
      return Module1.fax(this._myService);
    }

    public unsafe void setDeliveryTimeout(int timeout)
    {
      Module1.fay(this._myService, timeout);
    }

    public unsafe int deliveryTimeout()
    {
      return Module1.faz(this._myService);
    }

    public unsafe void setDisplayResultTimeout(int timeout)
    {
      Module1.fba(this._myService, timeout);
    }

    public unsafe int displayResultTimeout()
    {
      return Module1.fbb(this._myService);
    }

    public unsafe void setConnectionAdviceTimeout(int timeout)
    {
      Module1.fbg(this._myService, timeout);
    }

    public unsafe int connectionAdviceTimeout()
    {
      return Module1.fbh(this._myService);
    }

    public unsafe void disableCertificationMode()
    {
      Module1.far(this._myService);
    }

    public unsafe void disableTraceLogging()
    {
      Module1.fat(this._myService);
    }

    public unsafe void setSerialHeartBeatInterval(int serialHeartBeatInterval)
    {
      Module1.fbe(this._myService, serialHeartBeatInterval);
    }

    public unsafe int serialHeartBeatInterval()
    {
      return Module1.fbf(this._myService);
    }

    public Terminal getTerminal(string terminalIdentifier)
    {
      // Linear search in which the first match wins; == on strings is ordinal and case-sensitive,
      // and a null identifier matches a terminal whose identifier() is null.
      foreach (Terminal terminal in this.getConnectedTerminals())
      {
        if (terminal.identifier() == terminalIdentifier)
          return terminal;
      }
      return null;
    }

    /// <summary>
    /// Wraps the live list, so services added later show up in the returned view; before any
    /// registration, a fresh empty list is returned instead.
    /// </summary>
    public static ReadOnlyCollection<Service> getServices()
    {
      if (Service._services == null)
        return new List<Service>().AsReadOnly();
      return Service._services.AsReadOnly();
    }

    /// <summary>
    /// List.Add does not check for duplicates, so registering the same service twice lists it
    /// twice.
    /// </summary>
    private static void addService(Service service)
    {
      Monitor.Enter(Service.lockObj);
      if (Service._services == null)
        Service._services = new List<Service>();
      Service._services.Add(service);
      Monitor.Exit(Service.lockObj);
    }

    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
      // When disposing is false, nothing is released, so native memory is freed only through an
      // explicit Dispose call.
      if (disposing)
      {
        this.releaseUnmanagedService();
      }
    }

    public void Dispose()
    {
      this.Dispose(true);
      // After the first call the pointer is null, so later Dispose calls free nothing further.
      GC.SuppressFinalize(this);
    }
  }
}
