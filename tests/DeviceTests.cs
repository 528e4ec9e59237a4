using System;
using System.Collections.Generic;
using EzMarket.WP7Tools.DeviceTools;
using EzMarket.WP7Tools.XapTools;
using Microsoft.SmartDevice.Connectivity;
using Xunit;

namespace EzMarket.Tests
{
    public class DeviceTests
    {
        private static Device ConnectedPhone()
        {
            Device device = new DatastoreManager(0).GetPlatforms()[0].GetDevices()[0];
            device.Connect();
            return device;
        }

        [Fact]
        public void Deploy_InstallsThenUpdatesThenReinstallsWhenForced()
        {
            Device device = ConnectedPhone();
            Guid productId = Guid.NewGuid();
            string path = TestXap.Build(TestXap.NewFolder(), productId, "Deployed");
            var steps = new List<EzXapOperationStatus>();

            // With force off, deploying a package that is already installed updates it, and with
            // force on it installs it again. Each call first hands its in-progress status to
            // steps.Add, so steps records Installing, Updating, Installing.
            Assert.Equal(EzXapOperationStatus.Installed, EzDevice.Deploy(device, productId, "apps.normal", "", path, false, steps.Add));
            Assert.Equal(EzXapOperationStatus.Updated, EzDevice.Deploy(device, productId, "apps.normal", "", path, false, steps.Add));
            Assert.Equal(EzXapOperationStatus.Installed, EzDevice.Deploy(device, productId, "apps.normal", "", path, true, steps.Add));

            Assert.Equal(new[] { EzXapOperationStatus.Installing, EzXapOperationStatus.Updating, EzXapOperationStatus.Installing }, steps);
            Assert.True(device.IsApplicationInstalled(productId));
        }

        [Fact]
        public void Uninstall_RemovesThePackageAndSaysWhenThePhoneHasNone()
        {
            Device device = ConnectedPhone();
            Guid productId = Guid.NewGuid();
            EzDevice.Deploy(device, productId, "apps.normal", "", TestXap.Build(TestXap.NewFolder(), productId, "Removed"), false, s => { });

            Assert.Equal(EzXapOperationStatus.Uninstalled, EzDevice.Uninstall(device, productId));
            // Uninstalling a package that the phone no longer has reports NotInstalled instead of
            // throwing.
            Assert.Equal(EzXapOperationStatus.NotInstalled, EzDevice.Uninstall(device, productId));
        }

        /// <summary>
        /// Each row pairs an SDK error text with the advice constant expected for it; the last
        /// row's text matches none of the other three.
        /// </summary>
        [Theory]
        [InlineData("The phone's screen is locked.", ConnectionManager.MessageUnlockScreen)]
        [InlineData("The phone is not registered for development.", ConnectionManager.MessageNotUnlocked)]
        [InlineData("The device is not connected.", ConnectionManager.MessageCheckCable)]
        [InlineData("Access denied.", ConnectionManager.MessageConnectFailed)]
        public void GetErrorMessage_GivesTheAdviceForTheSdkError(string error, string message)
        {
            Assert.Equal(message, ConnectionManager.GetErrorMessage(new SmartDeviceException(error)));
        }
    }
}
