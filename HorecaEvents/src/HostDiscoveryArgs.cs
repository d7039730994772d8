/*
 * Event data describing one discovered host and whether it is registered.
 */
using System;

public class HostDiscoveryArgs : EventArgs 
{
    public string IPAddress { get; set; }
    public string PhysicialAddress { get; set; }
    public bool Registered { get; set; }
    public string Description { get; set; }
}
