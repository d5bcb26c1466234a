using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using alroVel;
using alroVel.Device;
using alroVel.Device.BLE;
using alroVel.Device.Command;
using alroVel.Device.Trainer;
using alroVel.Device.WinBle;
using alroVel.User;
using alroVel.User.Bike;
using WindowsBle;

// The backend keeps its data in a temp folder and is started as the application starts it.
var dataDir = Directory.CreateTempSubdirectory("alroVel-example");
dravivioApplicationBackendConfig.AppDataLocalDir = dataDir;
dravivioApplicationBackendConfig.DataDir = dataDir.CreateSubdirectory("Data");
var backend = new dravivioApplicationBackend();
backend.Start();
backend.PublishStartupMessages();
Console.WriteLine($"Backend started, data folder {dataDir.FullName}");

// A simulated Technogym trainer in radio range: it echoes each control-point message it receives
// and sends its power four times a second.
var simulation = BleApi.GUID_CHAR_TECHNOGYM_ST_SIMULATION;
var powerMeasurement = BleApi.GUID_CHAR_CYCLING_POWER_MEASUREMENT;
var peripheral = new BlePeripheral("BluetoothLE#BluetoothLE00:1a:7d:da:71:13-c8:fd:19:a2:b3:c4", 0xC8FD19A2B3C4, "Technogym MyCycling");
peripheral.AddService(BleApi.GUID_TECHNOGYM).AddCharacteristic(simulation, BleCharacteristicFlags.Write | BleCharacteristicFlags.Notify);
peripheral.AddService(BleApi.GUID_POWER).AddCharacteristic(powerMeasurement, BleCharacteristicFlags.Notify);
var received = new BlockingCollection<byte[]>();
peripheral.WriteHandler = (characteristic, data) =>
{
    received.Add(data);
    peripheral.Notify(characteristic.Uuid, data);
};
BlePeripherals.Register(peripheral);
using var pedalling = new Timer(_ => peripheral.Notify(powerMeasurement, new byte[] { 0, 0, 150, 0 }), null, 0, 250);

// The device configuration holds that trainer, as the application stores it.
var configuration = new dravivioDeviceMainManagerConfiguration
{
    TrainerID = peripheral.DeviceId,
    TrainerTypeApi = new dravivioTrainerType { Producer = "Technogym", Model = "MyCycling", TrainerClass = dravivioTrainerTypeClass.TECHNOGYM }
};
configuration.Devices.Add(new WinBleDeviceInfo(peripheral.DeviceId) { DeviceName = peripheral.Name, DeviceTypeHint = WinBleDeviceType.TechnoGym });
var manager = new dravivioDeviceMainManager(configuration);
manager.Initialized = true;
// The rider's weight and bike, as the application sets them: the slope message carries their 90 + 10 kg.
manager.Settings = new dravivioDeviceUserDefinedEnvironment(new dravivioUser { Weight = 90 }, new dravivioBike { Weight = 10 });

var trainer = manager.Trainer.ResistanceControllerDevice;
trainer.Connect();
SpinWait.SpinUntil(() => trainer.ConnectionStatus == dravivioDeviceConnectionStatus.Connected, 5000);
Console.WriteLine($"{trainer.Name}: {trainer.ConnectionStatus}");

void Send(dravivioDeviceCommandType type, object parameter)
{
    trainer.StartCommand(new dravivioDeviceCommand(type, parameter, (device, result) => Console.WriteLine($"{type} {parameter}: success {result.Success}")));
    if (received.TryTake(out var message, 5000))
        Console.WriteLine($"  the trainer received the control-point message {BitConverter.ToString(message)}");
    else
        Console.WriteLine("  the trainer received nothing");
}

Send(dravivioDeviceCommandType.SetSlope, 3.5f);
Send(dravivioDeviceCommandType.SetPower, 180);

foreach (var value in trainer.CurrentValues)
    Console.WriteLine($"Recorded {value.Attribute}: {value.Value}");

manager.Dispose();
backend.Dispose();
BlePeripherals.Remove(peripheral.DeviceId);
dataDir.Delete(true);
