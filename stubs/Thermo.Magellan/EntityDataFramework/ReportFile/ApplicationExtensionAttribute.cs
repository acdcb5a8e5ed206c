// Stand-in for the nodes' host program SDK (Thermo.Magellan.EntityDataFramework.ReportFile): registers a class as an extension of a host application part, written from the 008 value editor's calls.
using System;

namespace Thermo.Magellan.EntityDataFramework.ReportFile
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ApplicationExtensionAttribute : Attribute
    {
        public ApplicationExtensionAttribute(string extensionPoint, string guid, Type contract)
        {
            ExtensionPoint = extensionPoint;
            Guid = new Guid(guid);
            Contract = contract;
        }

        public string ExtensionPoint { get; private set; }
        public Guid Guid { get; private set; }
        public Type Contract { get; private set; }
    }
}
