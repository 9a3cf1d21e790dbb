// Stand-in for the Revit API: the attributes an add-in puts on its commands and applications. Written from the add-in's callers; not Autodesk's code.
using System;

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode { Manual = 1, ReadOnly = 2 }
    public enum RegenerationOption { Manual = 1 }
    public enum JournalingMode { UsingCommandData = 0, NoCommandData = 1 }

    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode) { Mode = mode; }
        public TransactionMode Mode { get; }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class RegenerationAttribute : Attribute
    {
        public RegenerationAttribute(RegenerationOption option) { Option = option; }
        public RegenerationOption Option { get; }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class JournalingAttribute : Attribute
    {
        public JournalingAttribute(JournalingMode mode) { Mode = mode; }
        public JournalingMode Mode { get; }
    }
}
