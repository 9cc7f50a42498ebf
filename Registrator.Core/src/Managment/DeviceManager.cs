/*
 * Manages device configurations kept in the device database: adding, editing, marking for deletion
 * and listing. Each public method opens the database first if it is closed. Add and edit set the
 * interface port from the protocol, then reject address or name clashes among unmarked devices
 * that pass the same DeviceFilter, and only then write. Add also copies the template when the
 * form's code has no Udid, and it checks that the template loads. Every successful write raises
 * ConfigUpdated and then logs to the device event log. Deletion is refused while a channel or a
 * relay still refers to the device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalmenex.Base;
using Microsoft.AppCenter.Crashes;
using Registrator.Core.EventLog;
using Registrator.Core.Helpers;
using Registrator.Core.Models;
using Registrator.Core.Models.LowLevelModels;
using Registrator.Core.Models.Managment;
using Registrator.DAL;
using Registrator.DAL.Db.Manager;
using Registrator.DAL.Db.Models;
using Registrator.Core.Models.TemplateModels;

namespace Registrator.Core.Managment
{
    public class DeviceManager : IDeviceManager
    {
        public event EventHandler ConfigUpdated;

        /// <summary>
        /// These defaults are written into incoming forms. Every ModbusRTU device gets
        /// _defaultUSBPort as its interface, and a non-RTU device with TcpPort 0 gets
        /// _defaultTcpPort.
        /// </summary>
        private InterfacePort _defaultUSBPort;
        private uint _defaultTcpPort;
        private IDeviceDbManager _deviceDbManager;
        private IChannelDbManager _channelDbManager;
        private Templates.ITemplateManagmentFacade _templateFacade;
        private IRelayManagmentFacade _relayFacade;
        private IDeviceEventLog _deviceEventLog;

        public DeviceManager(IDeviceDbManager deviceDbManager, IChannelDbManager channelDbManager,
            Templates.ITemplateManagmentFacade templateFacade, IRelayManagmentFacade relayFacade,
            IDeviceEventLog deviceEventLog,
            InterfacePort defaultUSBPort, uint defaultTcpPort)
        {
            _deviceDbManager = deviceDbManager;
            _channelDbManager = channelDbManager;
            _templateFacade = templateFacade;
            _deviceEventLog = deviceEventLog;
            _relayFacade = relayFacade;
            _defaultUSBPort = defaultUSBPort;
            _defaultTcpPort = defaultTcpPort;
        }

        /// <summary>
        /// Returns the newly generated id on success. The form is changed in place: its
        /// InterfacePort, and possibly its TcpPort, are overwritten before the checks run, so the
        /// caller's object ends up holding the stored values.
        /// </summary>
        public Result<int, DeviceError> AddDevice(AddDeviceForm form, DeviceFilter deviceType)
        {
            if (_deviceDbManager.IsClosed())
            {
                var result = _deviceDbManager.Open();
                if (result.IsError)
                {
                    return new Result<int, DeviceError>(DeviceError.InternalError, "internal error");
                }
            }

            
            // The id is generated before the conflict checks because they exclude records with
            // this id. Since the id is new, no existing record matches it.
            int internalId = Utils.Db.GenerateId();
            // ModbusRTU always uses the configured USB port, whatever the form says. Any other
            // protocol is forced onto Ethernet, where a TcpPort of 0 means the default. For
            // example, 0 becomes _defaultTcpPort, while 5000 is kept.
            if (form.Protocol == Protocol.ModbusRTU)
            {
                form.InterfacePort = _defaultUSBPort;
            }
            else
            {
                form.InterfacePort = InterfacePort.Ethernet;
                if (form.TcpPort == 0)
                {
                    form.TcpPort = _defaultTcpPort;
                }
            }
            
            // The address check runs before the name check, so a form that clashes on both is
            // reported as DeviceConflictAddress.
            var checkAddressConflictResult = IsNotConflictByAddress(form, internalId, deviceType);
            if (checkAddressConflictResult.IsError)
            {
                return new Result<int, DeviceError>(checkAddressConflictResult.ErrorCode, checkAddressConflictResult.Message);
            }

            var checkNameConflictResult = IsNotConflictName(form, internalId, deviceType);
            if (checkNameConflictResult.IsError)
            {
                return new Result<int, DeviceError>(checkNameConflictResult.ErrorCode, checkNameConflictResult.Message);
            }

            var tplCode = form.TemplateCode;
            // A null or empty Udid makes CopyTemplate create a template from the DeviceCode. The
            // code it returns replaces the form's code for both loading and storing.
            if (string.IsNullOrEmpty(form.TemplateCode.Udid))
            {
                var copyResult = _templateFacade.CopyTemplate(form.TemplateCode.DeviceCode);
                if (copyResult.IsError)
                {
                    return new Result<int, DeviceError>(DeviceError.InternalError, copyResult.Message);
                }

                tplCode = copyResult.Data;
            }

            // Loading the template confirms it exists before any record is written. On failure,
            // the code parts and the message are sent to App Center Crashes, and the caller gets a
            // localized message.
            var tpl = _templateFacade.LoadTemplate(tplCode.FullCode);
            if (tpl.IsError)
            {
                Crashes.TrackError(new Exception("Template is not found: " + tplCode.FullCode + " code: " + tplCode.DeviceCode + " udid: " + tplCode.Udid + " error: " + tpl.Message));
                return new Result<int, DeviceError>(DeviceError.InternalError, "Шаблон прибора не найден");
            }


            // Enum and uint values from the form are stored as int. CreateDateTime holds local
            // DateTime.Now in ticks, which ToDevice turns back into a DateTime.
            var resultCreate = _deviceDbManager.Create(new DeviceConfData()
            {
                Id = internalId,
                Name = form.Name,
                Protocol = (int)form.Protocol,
                Interface = (int)form.InterfacePort,
                TemplateCode = tplCode.FullCode,
                Address = (int)form.Address,
                TcpAddress = form.TcpAddress,
                TcpPort = (int)form.TcpPort,
                ReadTimeout = (int)form.ReadTimeout,
                WriteTimeout = (int)form.WriteTimeout,
                SerialSetup = (int)form.SerialSetup,
                SerialSpeed = (int)form.SerialSpeed,
                AllowPacketRead = form.AllowPacketRead,
                CreateDateTime = DateTime.Now.Ticks
            });

            if (resultCreate.IsError)
            {
                return new Result<int, DeviceError>(DeviceError.InternalError, "internal error");
            }

            // The event fires only after the record is written, and before the event log entry.
            ConfigUpdated?.Invoke(this, new EventArgs());

            _deviceEventLog.LogAdd(form.Name);

            return new Result<int, DeviceError>(internalId);
        }

        /// <summary>
        /// Applies the same port setting and conflict checks as AddDevice, but keyed on form.Id so
        /// that the device's own record is not a clash. Returns the data of the Edit result rather
        /// than the id.
        /// </summary>
        public Result<int, DeviceError> EditDevice(EditDeviceForm form, DeviceFilter deviceType)
        {

            if (_deviceDbManager.IsClosed())
            {
                var result = _deviceDbManager.Open();
                if (result.IsError)
                {
                    return new Result<int, DeviceError>(DeviceError.InternalError, "internal error");
                }
            }

            if (form.Protocol == Protocol.ModbusRTU)
            {
                form.InterfacePort = _defaultUSBPort;
            }
            else
            {
                form.InterfacePort = InterfacePort.Ethernet;
                if (form.TcpPort == 0)
                {
                    form.TcpPort = _defaultTcpPort;
                }
            }

            var checkAddressConflictResult = IsNotConflictByAddress(form, form.Id, deviceType);
            if (checkAddressConflictResult.IsError)
            {
                // The checker already returns this result type, so its error passes through
                // unchanged.
                return checkAddressConflictResult;
            }

            var checkNameConflictResult = IsNotConflictName(form, form.Id, deviceType);
            if (checkNameConflictResult.IsError)
            {
                return checkNameConflictResult;
            }

            // The current record is read before Edit for two reasons: its CreateDateTime is kept,
            // and its old values are compared with the form for the log entry.
            var device = _deviceDbManager.Get(form.Id).Data;

            var resultCreate = _deviceDbManager.Edit(new DeviceConfData()
            {
                Id = form.Id,
                Name = form.Name,
                TcpAddress = form.TcpAddress,
                Address = (int)form.Address,
                SerialSpeed = (int)form.SerialSpeed,
                WriteTimeout = (int)form.WriteTimeout,
                SerialSetup = (int)form.SerialSetup,
                TcpPort = (int)form.TcpPort,
                Protocol = (int)form.Protocol,
                Interface = (int)form.InterfacePort,
                TemplateCode = form.TemplateCode.FullCode,
                AllowPacketRead = form.AllowPacketRead,
                ReadTimeout = (int)form.ReadTimeout,
                CreateDateTime = device.CreateDateTime
            });

            if (resultCreate.IsError)
            {
                return new Result<int, DeviceError>(DeviceError.InternalError, "internal error");
            }

            ConfigUpdated?.Invoke(this, new EventArgs());

            // The log gets the name from before the edit, together with the changes that
            // CheckChanges finds between the old record and the form.
            _deviceEventLog.LogEdit(device.Name, device.CheckChanges(form));

            return new Result<int, DeviceError>(resultCreate.Data);
        }

        /// <summary>
        /// Only marks the record. Marked devices drop out of the GetAllByMarked(false) lists that
        /// GetDevices and the conflict checks use.
        /// </summary>
        public Result<int, DeviceError> DeleteDevice(int id)
        {
            if (_deviceDbManager.IsClosed())
            {
                var result = _deviceDbManager.Open();
                if (result.IsError)
                {
                    return new Result<int, DeviceError>(DeviceError.InternalError, "internal error");
                }
            }

            // Any unmarked channel whose DeviceId equals id blocks deletion.
            var resultCheckIsUsedDevice = CheckDeviceIsUsed(id);
            if (resultCheckIsUsedDevice.Data.Any())
            {
                return new Result<int, DeviceError>(DeviceError.DeviceIsUsed, "one of channels used this input device");
            }

            // The record is fetched before it is marked so its name is still available for the
            // log. If Data is null, the log gets the fallback text.
            var device = _deviceDbManager.Get(id);

            // Relays are checked after channels. Both cases return DeviceIsUsed, with different
            // messages.
            if (_relayFacade.GetAllDevicesUsedByRelays().Any(x => x == id))
            {
                return new Result<int, DeviceError>(DeviceError.DeviceIsUsed, "one of relay used this device");
            }

            var resultMarkForDelete = _deviceDbManager.MarkForDeletion(id);
            if (resultMarkForDelete.IsError)
            {
                return new Result<int, DeviceError>(DeviceError.InternalError, resultMarkForDelete.Message);
            }

            ConfigUpdated?.Invoke(this, new EventArgs());

            _deviceEventLog.LogDelete(device.Data?.Name ?? "Ошибка");

            return new Result<int, DeviceError>(resultMarkForDelete.Data);
        }

        /// <summary>
        /// Each unmarked record is converted using the type from its template info, then filtered.
        /// Input keeps InputModule, Output keeps OutputModule, and any other filter keeps every
        /// device; Input_Output devices pass every filter. ToList runs the template lookups once,
        /// here.
        /// </summary>
        public Result<IEnumerable<DeviceConfig>, DeviceError> GetDevices(DeviceFilter deviceType)
        {
            if (_deviceDbManager.IsClosed())
            {
                var result = _deviceDbManager.Open();
                if (result.IsError)
                {
                    return new Result<IEnumerable<DeviceConfig>, DeviceError>(DeviceError.InternalError, "internal error");
                }
            }

            var resultDb = _deviceDbManager.GetAllByMarked(false);
            if (resultDb.IsError)
            {
                return new Result<IEnumerable<DeviceConfig>, DeviceError>(DeviceError.InternalError, resultDb.Message);
            }

            return new Result<IEnumerable<DeviceConfig>, DeviceError>(
                resultDb.Data.Select(x =>
                {
                    var deviceTemplate = _templateFacade.GetTemplateInfo(Templates.TemplateCode.Parse(x.TemplateCode));

                    return (x as IDeviceConfData)?.ToDevice(deviceTemplate.Type);
                })
                .Where(x => 
                {
                    if (x.DeviceType == DeviceType.Input_Output) return true;
                    if (deviceType == DeviceFilter.Input)
                    {
                        return x.DeviceType == DeviceType.InputModule;
                    }
                    else if (deviceType == DeviceFilter.Output)
                    {
                        return x.DeviceType == DeviceType.OutputModule;
                    }
                    else return true;
                })
                .ToList());
        }

        /// <summary>
        /// Any database error is reported as NotFound. No DeviceFilter applies, so a device of any
        /// type is returned.
        /// </summary>
        public Result<DeviceConfig, DeviceError> GetDevice(int id)
        {
            if (_deviceDbManager.IsClosed())
            {
                var result = _deviceDbManager.Open();
                if (result.IsError)
                {
                    return new Result<DeviceConfig, DeviceError>(DeviceError.InternalError, "internal error");
                }
            }

            var resultDb = _deviceDbManager.Get(id);
            if (resultDb.IsError)
            {
                return new Result<DeviceConfig, DeviceError>(DeviceError.NotFound, resultDb.Message);
            }

            var device = resultDb.Data;
            var deviceTemplate = _templateFacade.GetTemplateInfo(Templates.TemplateCode.Parse(device.TemplateCode));

            return new Result<DeviceConfig, DeviceError>(device?.ToDevice(deviceTemplate.Type));
        }

        /// <summary>
        /// Returns 1 when there is no clash. Only devices passing the same filter are compared. For
        /// ModbusRTU, a clash means the same interface port and Address. Other protocols must also
        /// match TcpAddress and TcpPort: two Ethernet devices with equal TcpAddress and Address but
        /// ports 5000 and 5001 do not clash.
        /// </summary>
        private Result<int, DeviceError> IsNotConflictByAddress(AddDeviceForm form, int id, DeviceFilter deviceType)
        {
            var resultGetDevices = _deviceDbManager.GetAllByMarked(false);
            if (resultGetDevices.IsError)
            {
                return new Result<int, DeviceError>(DeviceError.InternalError, "internal error");
            }

            var allDevices = GetDeviceConfData(resultGetDevices.Data, deviceType);

            bool isConflict = false;

            if (form.Protocol == Protocol.ModbusRTU)
            {
                isConflict = allDevices.Any(x => x.InterfacePort == form.InterfacePort && x.Address == form.Address && x.Id != id);
            }
            else
            {
                isConflict = allDevices.Any(x => x.InterfacePort == form.InterfacePort && x.TcpAddress == form.TcpAddress && x.Address == form.Address && x.Id != id && x.TcpPort == form.TcpPort);
            }

            if (isConflict)
            {
                return new Result<int, DeviceError>(DeviceError.DeviceConflictAddress, "Device on this address by interface is exist!");
            }

            return new Result<int, DeviceError>(1);
        }

        /// <summary>
        /// Returns 1 when the name is free. Names must be unique among unmarked devices passing the
        /// filter, not counting the record with this id. The string == comparison is exact and
        /// case-sensitive.
        /// </summary>
        private Result<int, DeviceError> IsNotConflictName(AddDeviceForm form, int id, DeviceFilter deviceType)
        {
            var resultGetDevices = _deviceDbManager.GetAllByMarked(false);
            if (resultGetDevices.IsError)
            {
                return new Result<int, DeviceError>(DeviceError.InternalError, "internal error");
            }

            var framesNameConflict = GetDeviceConfData(resultGetDevices.Data, deviceType).Any(x => x.Name == form.Name && x.Id != id);
            if (framesNameConflict)
            {
                return new Result<int, DeviceError>(DeviceError.DeviceConflictName, "Device name conflict");
            }

            return new Result<int, DeviceError>(1);
        }

        /// <summary>
        /// The query is deferred, so each enumeration repeats the template lookups. Both checkers
        /// enumerate it once with Any, which stops at the first match.
        /// </summary>
        IEnumerable<DeviceConfig> GetDeviceConfData(IEnumerable<IDeviceConfData> data, DeviceFilter deviceType)
        {
            return data.Select(x =>
                {
                    var deviceTemplate = _templateFacade.GetTemplateInfo(Templates.TemplateCode.Parse(x.TemplateCode));

                    return (x as IDeviceConfData)?.ToDevice(deviceTemplate.Type);
                })
                .Where(x =>
                {
                    if (x.DeviceType == DeviceType.Input_Output) return true;
                    if (deviceType == DeviceFilter.Input)
                    {
                        return x.DeviceType == DeviceType.InputModule;
                    }
                    else if (deviceType == DeviceFilter.Output)
                    {
                        return x.DeviceType == DeviceType.OutputModule;
                    }
                    else return true;
                });
        }

        /// <summary>
        /// Returns the ids of unmarked channels bound to the device; the list is empty when there
        /// are none. If the channel database cannot be opened, an error result is returned instead.
        /// </summary>
        public Result<IReadOnlyList<int>> CheckDeviceIsUsed(int deviceId)
        {
            if (_channelDbManager.IsClosed())
            {
                var result = _channelDbManager.Open();
                if (result.IsError)
                {
                    return new Result<IReadOnlyList<int>>(1, "internal error");
                }
            }

            return new Result<IReadOnlyList<int>>(_channelDbManager.GetAllByMarked(false).Data.Where(x => x.DeviceId == deviceId).Select(x => x.Id).ToList());
        }
    }
    
}
