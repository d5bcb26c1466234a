/*
 * Reads three fitness machine service characteristics and turns them into log lines only; no
 * reading is recorded here. Feature and status data are always logged at info level. Control point
 * answers are logged as warnings that name the refused request.
 */
using System;
using alroVel.Device.BLE.Characteristicdata.FTMS;

namespace alroVel.Device.BLE
{
    /// <summary>
    /// Fitness machines: logs what the machine tells of its features, its status and the answers
    /// of its control point.
    /// </summary>
    public class FtmsBleController : BleDeviceController
    {
        public FtmsBleController(BleDeviceBase device) : base(device)
        {
        }

        public override void ReceiveData(Guid characteristic, byte[] data)
        {
            // The base handles every characteristic first, so the branches below only add logging
            // on top of it.
            base.ReceiveData(characteristic, data);
            if (characteristic == BleApi.GUID_CHAR_FITNESS_MACHINE_FEATURE)
            {
                var feature = new BleFtmsFeature(data);
                log.Info($"FTMS features: {feature.SupportedFeatures}, target settings: {feature.SupportedTargetSettings}");
            }
            else if (characteristic == BleApi.GUID_CHAR_FITNESS_MACHINE_STATUS)
            {
                var status = new BleFtmsStatus(data);
                log.Info($"FTMS status: {status.StatusCode}");
            }
            else if (characteristic == BleApi.GUID_CHAR_FITNESS_MACHINE_CONTROL_POINT)
            {
                var answer = new BleFtmsControlPoint(data);
                // A successful answer stays silent, so the log shows only refusals.
                if (answer.Result != BleFtmsControlPoint.ResultCode.Success)
                    log.Warn($"FTMS control point refused {answer.RequestCode}: {answer.Result}");
            }
        }
    }
}
