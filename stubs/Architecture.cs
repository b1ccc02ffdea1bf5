// Stand-in for the architecture framework the device type manager runs in (kernel, element
// registry, services manager, service and linker contracts). It holds only what the project calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ArchitectureLayer.Architecture
{
    /// <summary>
    /// The kernel: the registry of architecture elements and the services manager.
    /// </summary>
    public interface IKernel
    {
        ElementsProvider ElementsProvider { get; }
        ServicesManager ServicesManager { get; }
    }

    public class Kernel : IKernel
    {
        public ElementsProvider ElementsProvider { get; } = new ElementsProvider();
        public ServicesManager ServicesManager { get; } = new ServicesManager();
    }

    /// <summary>
    /// Holds the bricks registered in the kernel, so that callers find them by type.
    /// </summary>
    public class ElementsProvider
    {
        private readonly List<object> elements = new List<object>();

        public void Register(object element)
        {
            elements.Add(element);
        }

        public IList<T> GetElements<T>()
        {
            return elements.OfType<T>().ToList();
        }
    }

    /// <summary>
    /// Hands each notified event to its subscribers (the host).
    /// </summary>
    public class ServicesManager
    {
        public event Action<string, object> EventNotified;

        public void NotifyEvent(string eventId, object eventArgs)
        {
            EventNotified?.Invoke(eventId, eventArgs);
        }
    }
}

namespace ArchitectureLayer.Services
{
    /// <summary>
    /// An owner of services, such as a device.
    /// </summary>
    public interface IServiceOwner
    {
    }

    /// <summary>
    /// Told when a service it launched asynchronously has finished.
    /// </summary>
    public interface IAsynchronousServiceLauncher
    {
        void NotifyAsynchronousServiceExecutionFinished(string serviceId, IServiceOwner owner, object[] result);
    }
}

namespace Linker
{
    /// <summary>
    /// Told when data it is linked to has changed.
    /// </summary>
    public interface ILinkerOwner
    {
        void NotificationLinkedDataHasChanged(object objectId, object newValue);
    }
}
