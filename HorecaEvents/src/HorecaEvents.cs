/*
 * Declares three event signatures and exposes each as an event on a subclass of
 * UDPEvents.UDPEvents; nothing in this class raises them.
 */
using System;

using UDPEvents;

public delegate void HorecaHostDatabaseSync(object Sender, HorecaHostDatabaseSyncEventArgs Args);
public delegate void HorecaHostDiscovery(object Sender, HostDiscoveryArgs Args);
/// <summary>
/// Discovery requests carry no data, so they use plain EventArgs.
/// </summary>
public delegate void HorecaHostDiscoveryRequest(object Sender, EventArgs Args);

public class HorecaEvents : UDPEvents.UDPEvents
{
    public event HorecaHostDatabaseSync OnHostDatabaseSync;
    public event HorecaHostDiscovery OnHostDiscovery;
    public event HorecaHostDiscoveryRequest OnHostDiscoveryRequest;
}
