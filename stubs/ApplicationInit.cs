// Stands in for the host program's start contract: the host starts each IApplicationInit export.
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;

namespace BrimerelFisher.Xcalibur.Service.Contract.Application
{
    public interface IApplicationInit
    {
        void InitCritical(ISystemModel model);

        Task InitNonCritical(ISystemModel model);
    }

    public enum Priority
    {
        Medium
    }

    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class)]
    public class ApplicationInitAttribute : Attribute
    {
        public ApplicationInitAttribute(Priority priority)
        {
            Priority = priority;
        }

        public Priority Priority { get; }
    }
}
