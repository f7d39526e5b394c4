/*
 * Stand-in for the vSphere SOAP server's managed object types, which can't be had here: the
 * inventory entities that the SOAP stand-in (SoapInventory.cs) builds, and the VM power states.
 */
using CylenoSoap;

namespace VimApi
{
    public enum VirtualMachinePowerState
    {
        poweredOff,
        poweredOn,
        suspended
    }

    public class HostSystem : CEntity
    {
        internal HostSystem(string reference, string name)
            : base(EType.ET_HOST, reference, name)
        {
        }
    }

    public class Datacenter : CEntity
    {
        internal Datacenter(string reference, string name)
            : base(EType.ET_DATACENTER, reference, name)
        {
        }
    }

    public class Folder : CEntity
    {
        internal Folder(string reference, string name)
            : base(EType.ET_FOLDER, reference, name)
        {
        }
    }
}
