// Stands in for the IoT device cloud the networked purifiers report to, asked by service name
// (App.Device_DeviceCmd.GetLatestData: a device's latest state; .SetPower: a power/mode command;
// .InitDeviceYousa: activation with billing mode and filter lives). It knows only the devices in
// Devices: those a test adds and those listed in stubs/data/iot-devices.txt (EntryFile); a new
// device waits for activation (status 6). Answers are the cloud's JSON text
// {"ret":200,"data":{…},"msg":""}; ret 404 for a device it does not know, 400 for a command the
// device's state refuses.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Stubs.Iot
{
    public static class IotCloud
    {
        public class Device
        {
            /// <summary>dStatus: 4 off, 6 waiting for activation; null when the device sent none.</summary>
            public int? Status = 6;
            public bool Online = true;
            public string UsedFlow = "0", RemainFlow = "0", Mode, BillingMode, FilterLives, CommId;
        }

        public static readonly Dictionary<string, Device> Devices = new Dictionary<string, Device>();

        /// <summary>A line: device id, dStatus (6 waiting for activation, 0 on, 4 off), online (1/0), used and remaining flow.</summary>
        private static readonly EntryFile<string> DeviceFile = new EntryFile<string>("iot-devices.txt", 5, f =>
        {
            var status = int.Parse(f[1]);
            Devices[f[0]] = new Device { Status = status, Online = f[2] == "1", UsedFlow = f[3], RemainFlow = f[4], CommId = status == 6 ? null : Guid.NewGuid().ToString("N") };
            return f[0];
        }, id => Devices.Remove(id));

        public static string Request(string service, IDictionary<string, string> args)
        {
            lock (Devices)
            {
                DeviceFile.Refresh();
                args.TryGetValue("deviceId", out var id);
                if (string.IsNullOrEmpty(id) || !Devices.TryGetValue(id, out var device))
                    return Answer(404, "设备不存在", null);
                switch (service)
                {
                    case "App.Device_DeviceCmd.GetLatestData":
                        var data = new JObject { ["deviceId"] = id, ["isOnline"] = device.Online ? 1 : 0, ["dUsedFlow"] = device.UsedFlow, ["dRemainFlow"] = device.RemainFlow };
                        if (device.Status != null)
                            data["dStatus"] = device.Status.ToString();
                        return Answer(200, "", data);
                    case "App.Device_DeviceCmd.SetPower":
                        if (device.CommId == null)
                            return Answer(400, "设备未激活", null);
                        device.Mode = args.TryGetValue("mode", out var mode) ? mode : "";
                        device.Status = device.Mode == "0" ? 4 : 0;
                        return Answer(200, "", new JObject { ["deviceId"] = id, ["mode"] = device.Mode });
                    case "App.Device_DeviceCmd.InitDeviceYousa":
                        if (device.CommId != null)
                            return Answer(400, "设备已激活", null);
                        device.CommId = Guid.NewGuid().ToString("N");
                        device.Status = 0;
                        args.TryGetValue("billingMode", out device.BillingMode);
                        args.TryGetValue("filterLives", out device.FilterLives);
                        return Answer(200, "", new JObject { ["deviceId"] = id, ["commId"] = device.CommId });
                    default:
                        return Answer(400, "非法请求：" + service, null);
                }
            }
        }

        private static string Answer(int ret, string msg, JObject data)
        {
            return new JObject { ["ret"] = ret, ["data"] = data, ["msg"] = msg }.ToString(Newtonsoft.Json.Formatting.None);
        }
    }
}
