/*
 * Parameterless delegate type with no return value, so handlers receive no event data.
 */
namespace Platform;

public delegate void SyncEvent();
