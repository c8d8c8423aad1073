/*
 * Checks the device claims DeviceFactory hands out. A write claim is held by one owner at a time
 * and logged to a text file per device type under ApplicationData. A read claim passes
 * write-marked calls on only while no other owner holds the device, and releasing a claim trims an
 * oversized log.
 */
using System;
using System.IO;
using Valritix.Auto.Exceptions;
using Xunit;

namespace Valritix.Auto.Tests
{
    public interface ICamera : IDeviceController
    {
        int Grab();

        /// <summary>
        /// Marked members are the ones a read claim refuses while another owner holds the device;
        /// the unmarked Grab still passes through.
        /// </summary>
        [DeviceWriteMethod]
        void SetExposure(int value);

        [DeviceWriteMethod]
        int Gain { get; set; }
    }

    // Each test claims a device type of its own, since a claim is kept per device type.
    public class Camera : DeviceController, ICamera
    {
        public int Exposure;

        public int Grab() => 7;

        public void SetExposure(int value) => Exposure = value;

        public int Gain { get; set; }
    }

    public class Stage : Camera { }

    public class LongLogCamera : Camera { }

    public class DeviceTests
    {
        private static readonly string AppData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify);

        static DeviceTests()
        {
            Directory.CreateDirectory(AppData);
        }

        private static string LogOf(Type device) => Path.Combine(AppData, device.FullName + ".txt");

        [Fact]
        public void WriteClaimIsHeldByOneOwnerAndLogged()
        {
            var first = DeviceFactory.CreateDevice<ICamera>(new Camera(), this, ControllerAccessType.Write);
            Assert.Equal(7, first.Grab());
            // While the first claim is open, a write claim by any other owner gets null instead of
            // a proxy.
            Assert.Null(DeviceFactory.CreateDevice<ICamera>(new Camera(), "other", ControllerAccessType.Write));
            first.Dispose();
            DeviceFactory.CreateDevice<ICamera>(new Camera(), "other", ControllerAccessType.Write).Dispose();

            var log = System.IO.File.ReadAllText(LogOf(typeof(Camera)));
            // Each claim logs the full type name of its owner, so the string owner "other" shows
            // up as System.String, and the last claim is the last entry.
            Assert.Contains("begin using:" + GetType().FullName + Environment.NewLine + "end using" + Environment.NewLine, log);
            Assert.EndsWith("begin using:System.String" + Environment.NewLine + "end using" + Environment.NewLine, log);
        }

        [Fact]
        public void ReadClaimWritesOnlyWhileNoOtherOwnerHoldsTheDevice()
        {
            var stage = new Stage();
            using (var reader = DeviceFactory.CreateDevice<ICamera>(stage, this, ControllerAccessType.Read))
            {
                reader.SetExposure(5);
            }
            // With no other owner holding the device, the write reached the wrapped stage.
            Assert.Equal(5, stage.Exposure);
            // Mono keeps the share mode of a file's first opener only, so the writer opens first.
            using (DeviceFactory.CreateDevice<ICamera>(new Stage(), "other", ControllerAccessType.Write))
            using (var reader = DeviceFactory.CreateDevice<ICamera>(stage, this, ControllerAccessType.Read))
            {
                // The proxy refuses both the marked method and the marked setter, and the stage
                // keeps exposure 5.
                Assert.Throws<AccessDeclinedException>(() => reader.SetExposure(6));
                Assert.Throws<AccessDeclinedException>(() => reader.Gain = 6);
                Assert.Equal(7, reader.Grab());
            }
            Assert.Equal(5, stage.Exposure);
        }

        [Fact]
        public void DisposingTrimsALongLogAndFreesTheDevice()
        {
            System.IO.File.WriteAllBytes(LogOf(typeof(LongLogCamera)), new byte[5000100]);
            DeviceFactory.CreateDevice<ICamera>(new LongLogCamera(), this, ControllerAccessType.Write).Dispose();

            // The log began 100 bytes over 5,000,000, and after one claim and release it is
            // exactly 5,000,000 bytes long.
            Assert.Equal(5000000, new FileInfo(LogOf(typeof(LongLogCamera))).Length);
            // This new claim succeeds, so the release freed the device.
            DeviceFactory.CreateDevice<ICamera>(new LongLogCamera(), this, ControllerAccessType.Write).Dispose();
        }
    }
}
