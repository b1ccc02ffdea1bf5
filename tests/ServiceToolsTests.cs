/*
 * Checks that ServiceTools, connected to a simulated drive, refuses a read lock and uploads
 * nothing while the registered synchronized-mode manager has a stop request pending, and otherwise
 * locks and reads the register normally.
 */
using System;
using ArchitectureLayer.Architecture;
using ATV71Dtm.Drive.DeviceServices.Common.Connect;
using ATV71Dtm.Drive.DeviceServices.Common.Tools;
using DriveLink;
using Xunit;

namespace Tests
{
    public class ServiceToolsTests
    {
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void NoTransferStartsWhileTheSynchronizedModeStopIsRequested(bool stopRequested)
        {
            Kernel kernel = new Kernel();
            kernel.ElementsProvider.Register(new SynchronizedModeManager { IsManaging = true, IsStopSynchronizedModeRequested = stopRequested });
            SimulatedDrive drive = new SimulatedDrive();
            // Seeds the register read later, so a successful upload of one word from address 3051
            // must yield 7 as a UInt16.
            drive.Registers[3051] = 7;
            ServiceTools serviceTools = new ServiceTools(drive, new ServiceToolsExternalContextDefault(kernel));

            Assert.True(serviceTools.Connect());
            Assert.Equal(!stopRequested, serviceTools.LockDevice(LockStates.Read));
            // The cast to object lets both branches share a type: null when the stop is requested,
            // the boxed UInt16 7 otherwise.
            Assert.Equal(stopRequested ? null : (object)(UInt16)7, serviceTools.UploadParameterValueFromAddressAsObject(3051, 1));
        }
    }
}
