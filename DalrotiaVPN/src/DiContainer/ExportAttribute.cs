using System;

namespace DiContainer
{
    /// <summary>
    /// Marks the class that Dalrotia.VPN.DiContainer creates for a contract nobody registered.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ExportAttribute : Attribute
    {
        public ExportAttribute(Type contractType)
        {
            ContractType = contractType;
        }

        public Type ContractType { get; }
    }
}
