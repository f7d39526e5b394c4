/*
 * Stand-in for the vSphere SOAP server (its inventory side), which can't be had here.
 * A host is a standalone ESX host: datacenter "ha-datacenter" holds the host "ha-host" and the
 * VM folder "ha-folder-vm" (named "vm"). The VMs registered over SOAP are kept in the host's
 * folder under StubHosts.Root, in /etc/vmware/hostd/vmInventory.xml, so every connection to the
 * host sees them; VM references are "1", "2", ... Register, unregister, reload, rename, power on
 * and custom options (written into the .vmx file) work on that inventory and the VM's files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Stubs;
using VimApi;

namespace CylenoSoap
{
    public partial class CSoapConnection
    {
        internal const string HostRef = "ha-host";
        internal const string DatacenterRef = "ha-datacenter";
        internal const string VmFolderRef = "ha-folder-vm";
        private static readonly object InventoryLock = new object();

        /// <summary>
        /// A snapshot of the host's inventory.
        /// </summary>
        public CHierarchy GetHierarchy()
        {
            lock (InventoryLock)
            {
                CEntity hostsRoot = new Folder("ha-folder-root", "Datacenters");
                CEntity host = hostsRoot.Add(new Datacenter(DatacenterRef, DatacenterRef)).Add(new HostSystem(HostRef, _hostName));
                CEntity foldersRoot = new Folder("ha-folder-root", "Datacenters");
                CEntity vmFolder = foldersRoot.Add(new Datacenter(DatacenterRef, DatacenterRef)).Add(new Folder(VmFolderRef, "vm"));
                foreach (XElement vm in LoadInventory().Root.Elements())
                {
                    host.Add(CreateVm(vm));
                    vmFolder.Add(CreateVm(vm));
                }
                return new CHierarchy(hostsRoot, foldersRoot);
            }
        }

        private static CVm CreateVm(XElement vm)
        {
            return new CVm((string)vm.Attribute("id"), (string)vm.Attribute("name"), (string)vm.Attribute("vmxCfgPath"),
                (VirtualMachinePowerState)Enum.Parse(typeof(VirtualMachinePowerState), (string)vm.Attribute("powerState")));
        }

        /// <summary>
        /// Registers the VM of the config file vmxPath ("[ds1] vm/a.vmx") into the VM folder and
        /// returns its reference.
        /// </summary>
        public string RegisterVM(string vmxPath, string name, bool asTemplate, string resourcePoolRef, string hostRef,
            string folderRef)
        {
            if (hostRef != HostRef || folderRef != VmFolderRef)
                throw new ArgumentException("No host " + hostRef + " or folder " + folderRef + " on host " + _hostName);
            string scPath = CSoapPath.Parse(hostRef, vmxPath).ScPath;
            if (!File.Exists(StubHosts.LocalPath(_hostName, scPath)))
                throw new FileNotFoundException("No config file " + vmxPath + " on host " + _hostName);
            lock (InventoryLock)
            {
                XDocument inventory = LoadInventory();
                if (inventory.Root.Elements().Any(vm => (string)vm.Attribute("vmxCfgPath") == scPath))
                    throw new InvalidOperationException("A VM of " + vmxPath + " is already registered on host " + _hostName);
                int id = 1 + inventory.Root.Elements().Select(vm => (int)vm.Attribute("id")).DefaultIfEmpty(0).Max();
                inventory.Root.Add(new XElement("ConfigEntry", new XAttribute("id", id), new XAttribute("vmxCfgPath", scPath),
                    new XAttribute("name", string.IsNullOrEmpty(name) ? Path.GetFileNameWithoutExtension(scPath) : name),
                    new XAttribute("template", asTemplate), new XAttribute("powerState", VirtualMachinePowerState.poweredOff)));
                SaveInventory(inventory);
                return id.ToString();
            }
        }

        public void UnregisterVM(string vmRef)
        {
            lock (InventoryLock)
            {
                XDocument inventory = LoadInventory();
                XElement vm = FindVm(inventory, vmRef);
                if ((string)vm.Attribute("powerState") == VirtualMachinePowerState.poweredOn.ToString())
                    throw new InvalidOperationException("VM " + vmRef + " is powered on");
                vm.Remove();
                SaveInventory(inventory);
            }
        }

        /// <summary>
        /// Reads the VM's config file again: it must still be there.
        /// </summary>
        public void Reload(string vmRef)
        {
            lock (InventoryLock)
            {
                VmxLines(FindVm(LoadInventory(), vmRef));
            }
        }

        /// <summary>
        /// Renames the VM in the inventory and in its config file (displayName).
        /// </summary>
        public void RenameVm(string vmRef, string name)
        {
            lock (InventoryLock)
            {
                XDocument inventory = LoadInventory();
                XElement vm = FindVm(inventory, vmRef);
                SetVmxOption(vm, "displayName", name);
                vm.SetAttributeValue("name", name);
                SaveInventory(inventory);
            }
        }

        /// <summary>
        /// Sets key = "value" in the VM's config file.
        /// </summary>
        public void SetVmCustomConfigOption(string vmRef, string key, string value)
        {
            lock (InventoryLock)
            {
                SetVmxOption(FindVm(LoadInventory(), vmRef), key, value);
            }
        }

        /// <summary>
        /// Powers the VM on; a template, a VM already on or one without its config file fails.
        /// </summary>
        public void PowerOn(string vmRef, int timeoutMilliseconds)
        {
            lock (InventoryLock)
            {
                XDocument inventory = LoadInventory();
                XElement vm = FindVm(inventory, vmRef);
                VmxLines(vm);
                if ((bool)vm.Attribute("template"))
                    throw new InvalidOperationException("VM " + vmRef + " is a template");
                if ((string)vm.Attribute("powerState") == VirtualMachinePowerState.poweredOn.ToString())
                    throw new InvalidOperationException("VM " + vmRef + " is already powered on");
                vm.SetAttributeValue("powerState", VirtualMachinePowerState.poweredOn);
                SaveInventory(inventory);
            }
        }

        private string InventoryPath
        {
            get { return StubHosts.LocalPath(_hostName, "/etc/vmware/hostd/vmInventory.xml"); }
        }

        private XDocument LoadInventory()
        {
            return File.Exists(InventoryPath) ? XDocument.Load(InventoryPath) : new XDocument(new XElement("ConfigRoot"));
        }

        private void SaveInventory(XDocument inventory)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(InventoryPath));
            inventory.Save(InventoryPath);
        }

        private XElement FindVm(XDocument inventory, string vmRef)
        {
            XElement vm = inventory.Root.Elements().FirstOrDefault(e => (string)e.Attribute("id") == vmRef);
            if (vm == null)
                throw new ArgumentException("No VM " + vmRef + " on host " + _hostName);
            return vm;
        }

        private List<string> VmxLines(XElement vm)
        {
            string vmx = StubHosts.LocalPath(_hostName, (string)vm.Attribute("vmxCfgPath"));
            if (!File.Exists(vmx))
                throw new FileNotFoundException("No config file " + (string)vm.Attribute("vmxCfgPath") + " on host " + _hostName);
            return File.ReadAllLines(vmx).ToList();
        }

        private void SetVmxOption(XElement vm, string key, string value)
        {
            List<string> lines = VmxLines(vm);
            string line = key + " = \"" + value + "\"";
            int index = lines.FindIndex(l => l.Split('=')[0].Trim().Equals(key, StringComparison.OrdinalIgnoreCase));
            if (index < 0)
                lines.Add(line);
            else
                lines[index] = line;
            File.WriteAllText(StubHosts.LocalPath(_hostName, (string)vm.Attribute("vmxCfgPath")), string.Join("\n", lines) + "\n");
        }
    }

    /// <summary>
    /// The inventory seen two ways: datacenters with their hosts and each host's VMs, and
    /// datacenters with their VM folders and the VMs in them.
    /// </summary>
    public class CHierarchy
    {
        private CEntity _hostsAndVms;
        private CEntity _foldersAndVms;

        internal CHierarchy(CEntity hostsAndVms, CEntity foldersAndVms)
        {
            _hostsAndVms = hostsAndVms;
            _foldersAndVms = foldersAndVms;
        }

        public CEntity HostsAndVms()
        {
            return _hostsAndVms;
        }

        public CEntity FoldersAndVms()
        {
            return _foldersAndVms;
        }
    }

    public class CEntity
    {
        public enum EType
        {
            ET_FOLDER,
            ET_DATACENTER,
            ET_HOST,
            ET_VM
        }

        private EType _type;
        private string _ref;
        private string _name;
        private CEntity _parent;
        private List<CEntity> _children = new List<CEntity>();

        protected CEntity(EType type, string reference, string name)
        {
            _type = type;
            _ref = reference;
            _name = name;
        }

        public EType Type { get { return _type; } }

        public string Ref { get { return _ref; } }

        public string Name { get { return _name; } }

        internal List<CEntity> Children { get { return _children; } }

        internal CEntity Add(CEntity child)
        {
            child._parent = this;
            _children.Add(child);
            return child;
        }

        /// <summary>
        /// The child (any descendant when recursive) of that reference and type; null if none.
        /// </summary>
        public CEntity GetChild(string reference, EType type, bool recursive)
        {
            foreach (CEntity child in _children)
            {
                if (child._type == type && child._ref == reference)
                    return child;
                CEntity found = recursive ? child.GetChild(reference, type, true) : null;
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// The nearest ancestor of that type; null if none.
        /// </summary>
        public CEntity GetParent(EType type)
        {
            CEntity parent = _parent;
            while (parent != null && parent._type != type)
                parent = parent._parent;
            return parent;
        }
    }

    public class CVm : CEntity
    {
        private string _vmxScPath;
        private VirtualMachinePowerState _powerState;

        internal CVm(string reference, string name, string vmxScPath, VirtualMachinePowerState powerState)
            : base(EType.ET_VM, reference, name)
        {
            _vmxScPath = vmxScPath;
            _powerState = powerState;
        }

        /// <summary>
        /// The config file's service-console path, "/vmfs/volumes/ds1/vm/a.vmx".
        /// </summary>
        public string VmxScPath { get { return _vmxScPath; } }

        public VirtualMachinePowerState PowerState { get { return _powerState; } }
    }

    public static class CHierarchyHelper
    {
        /// <summary>
        /// The VM below root whose config file is scPath; null if none.
        /// </summary>
        public static CVm FindVmByVmxScPath(CEntity root, string scPath)
        {
            foreach (CEntity child in root.Children)
            {
                CVm vm = child as CVm;
                if (vm != null && vm.VmxScPath == scPath)
                    return vm;
                vm = FindVmByVmxScPath(child, scPath);
                if (vm != null)
                    return vm;
            }
            return null;
        }

        /// <summary>
        /// The first child (depth first when recursive) of that name; null if none.
        /// </summary>
        public static CEntity GetFirstChildByName(CEntity parent, string name, bool recursive)
        {
            foreach (CEntity child in parent.Children)
            {
                if (child.Name == name)
                    return child;
                CEntity found = recursive ? GetFirstChildByName(child, name, true) : null;
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}
