/*
 * Struct carrying one IServiceListener reference, stored as passed, null included.
 */
namespace CTEPDotNetLib
{
  internal struct ServiceValue
  {
    public IServiceListener serviceListener;

    public ServiceValue(IServiceListener s)
      : this()
    {
      this.serviceListener = s;
    }
  }
}
