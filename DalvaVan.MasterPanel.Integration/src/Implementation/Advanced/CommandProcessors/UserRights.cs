/*
 * Each right is a single bit, so rights combine with |. None (0) means no rights, and
 * LoginCmdStateObject refuses to build a request with it.
 */
using System;

namespace DalvaVan.MasterPanel.Integration.Implementation.Advanced.CommandProcessors
{
    [Flags]
    public enum UserRights
    {
        None = 0,
        Upload = 1 << 0,
        Download = 1 << 1,
        Control = 1 << 2,
        Monitor = 1 << 3,
        Diagnostics = 1 << 4,
        LogView = 1 << 5
    }
}
