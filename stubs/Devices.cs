// Stand-in for the device framework: device bricks with their parameters managers and device
// services, the system device, and the functions manager that shows dialogs on a text console.
// It holds only what the project calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using ArchitectureLayer.Architecture;
using ArchitectureLayer.Services;
using DD.FM.Architecture;
using DD.SysDev.Architecture;
using ParametersManager.Architecture;

namespace DD.SysDev.Architecture
{
    /// <summary>
    /// A device: its parameters, its extra data and the device services registered on it.
    /// </summary>
    public class DeviceBrick : IServiceOwner
    {
        public ParametersManagerBrick parametersManager;
        public ParametersManagerBrick extraDataParametersManager;
        private readonly Dictionary<string, Func<object[], object[]>> deviceServices = new Dictionary<string, Func<object[], object[]>>();

        public DeviceBrick(IKernel kernel, DeviceBrick parentDevice)
        {
            Kernel = kernel;
            ParentDevice = parentDevice;
        }

        public IKernel Kernel { get; }

        public DeviceBrick ParentDevice { get; }

        public ParametersManagerBrick ParametersManager
        {
            get { return parametersManager; }
        }

        public ParametersManagerBrick ExtraDataParametersManager
        {
            get { return extraDataParametersManager; }
        }

        public void RegisterDeviceService(string serviceId, Func<object[], object[]> service)
        {
            deviceServices[serviceId] = service;
        }

        /// <summary>
        /// Runs the device service of that id, and returns its result (null when there is none).
        /// </summary>
        public object[] ExecuteDeviceService(string serviceId, object[] args)
        {
            Func<object[], object[]> service;
            return deviceServices.TryGetValue(serviceId, out service) ? service(args) : null;
        }

        /// <summary>
        /// Runs the device service of that id on a worker thread, then notifies the launcher.
        /// </summary>
        public void ExecuteAsynchronousDeviceService(string serviceId, IAsynchronousServiceLauncher launcher, object[] args)
        {
            ThreadPool.QueueUserWorkItem(state =>
                launcher.NotifyAsynchronousServiceExecutionFinished(serviceId, this, ExecuteDeviceService(serviceId, args)));
        }
    }

    public class SystemDeviceBrick : DeviceBrick
    {
        public FunctionsManagerBrick functionManager;

        public SystemDeviceBrick(IKernel kernel) : base(kernel, null)
        {
        }

        public bool IsInSynchroMode { get; set; }
    }
}

namespace DD.FM.Architecture
{
    /// <summary>
    /// Shows dialogs on its text output and reads the answers from its text input, and runs the
    /// functions of its owner device.
    /// </summary>
    public class FunctionsManagerBrick
    {
        private readonly DeviceBrick owner;

        public TextReader Input = Console.In;
        public TextWriter Output = Console.Out;

        public FunctionsManagerBrick(DeviceBrick owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Shows the panel id and each line of the user data, then returns the number typed, or -1
        /// when the dialog is closed without a number.
        /// </summary>
        public object[] DisplayComplexDialogBox(string panelId, params object[] userData)
        {
            Output.WriteLine("[" + panelId + "]");
            foreach (object data in userData)
            {
                IEnumerable items = data as IEnumerable;
                if (items == null || data is string)
                {
                    items = new object[] { data };
                }
                foreach (object item in items)
                {
                    Output.WriteLine(item);
                }
            }
            Output.WriteLine("Type the number of your answer:");
            int answer;
            if (!int.TryParse(Input.ReadLine(), out answer))
            {
                answer = -1;
            }
            return new object[] { answer };
        }

        public object[] ExecuteFunctionId(string functionId, object sender)
        {
            return owner.ExecuteDeviceService(functionId, null);
        }
    }
}
