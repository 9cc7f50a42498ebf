/*
 * Gives one entry point over two template stores: the read-only supported templates from
 * TemplatesLoader and the user-editable ones from EditableTemplateManager, chosen by whether a
 * code contains "user". Adding, editing and deleting a parameter each load the template, check it
 * for duplicate keys and name conflicts, write the whole template back through EditTemplate, and
 * then log to the device event log if an unmarked device uses that template code. Deletion also
 * checks the channel database, so a parameter bound to a channel is kept. The TempCode members
 * track a user template created during an editing session.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Registrator.Core.Models.TemplateModels;
using Jalmenex.Base;
using Registrator.Core.Communication;
using Registrator.DAL.Db.Manager;
using Microsoft.AppCenter.Crashes;
using Registrator.Core.EventLog;
using Registrator.Core.Helpers;
using Registrator.Core.Models;

namespace Registrator.Core.Templates
{
    public class TemplateManagmentFacade : ITemplateManagmentFacade
    {
        private TemplatesLoader _readOnlyTemplateManager;
        private EditableTemplateManager _editableTemplateManager;
        private IDeviceDbManager _deviceDbManager;
        private IChannelDbManager _channelDbManager;
        private IDeviceEventLog _deviceEventLog;
        /// <summary>
        /// Called after an edit only; adding and deleting parameters don't invoke it.
        /// </summary>
        private Action _paramChangedAction;

        public TemplateManagmentFacade(TemplatesLoader readOnlyTemplateManager,
            EditableTemplateManager editableTemplateManager,
            IDeviceDbManager deviceDbManager,
            IChannelDbManager channelDbManager,
            Action paramChangedAction)
        {
            // The event log isn't taken here; it stays null until AddLogger sets it, and every
            // logging call uses ?. so that it can be left out.
            _readOnlyTemplateManager = readOnlyTemplateManager;
            _editableTemplateManager = editableTemplateManager;
            _deviceDbManager = deviceDbManager;
            _channelDbManager = channelDbManager;
            _paramChangedAction = paramChangedAction;
        }


        #region ITemplateManagmentFacade

        /// <summary>
        /// Returns the same instance so the logger can be chained onto construction.
        /// </summary>
        public ITemplateManagmentFacade AddLogger(IDeviceEventLog deviceEventLog)
        {
            _deviceEventLog = deviceEventLog;
            return this;
        }

        public Result<bool, ManagmentParamCode> AddParameter(string code, Parameter param)
          => _addParameter(code, param);

        public Result<bool, ManagmentParamCode> AddParameters(string code, List<Parameter> parameters)
          => _addParameters(code, parameters);

        #endregion


        #region Используется UI-клиентом

        public Result<bool, ManagmentParamCode> _addParameter(string code, Parameter param)
        {
            // Read-only templates are rejected before anything is loaded or written.
            if (!IsEditable(code))
                return new Result<bool, ManagmentParamCode>(ManagmentParamCode.TemplateIsNotEditable, "not editable");

            var res = LoadTemplate(code);
            var _template = res.Data;
            // A user template that fails to load is treated as empty, so the first parameter can
            // still be added.
            if (res.IsError)
            {
                _template = new Template
                {
                    Parameters = new List<Parameter>(),
                    ParameterCategories = new ParameterCategory[0]
                };
            }

            // A parameter's identity is its address plus bitmask flag and bit position, so several
            // bit fields can share one register address.
            var p = _template.Parameters.FirstOrDefault(x => x.Address == param.Address && x.BitmaskEnable == param.BitmaskEnable && x.BitmaskPosition == param.BitmaskPosition);
            if (p == null)
            {
                // Runs only for new keys: a name may repeat only on a parameter with the same
                // Code.
                if (CheckConfictByName(param.Name, param.Code, _template.Parameters))
                    return new Result<bool, ManagmentParamCode>(ManagmentParamCode.ParameterConflictName, "conflict name");

                _template.Parameters.Add(param);
                // The list is re-sorted by the Address text after each insert, so the saved
                // template keeps address order.
                _template.Parameters = _template.Parameters.OrderBy(x => x.Address).ToList();
            }
            else
                return new Result<bool, ManagmentParamCode>(ManagmentParamCode.AlreadyExist, "parameter already exist");

            _editableTemplateManager.EditTemplate(code, _template);

            var usedDev = GetUsedDevice(code);
            // Logging needs a device that uses this template; the address is logged in decimal.
            if (usedDev.Result)
                _deviceEventLog?.LogAddParameter(usedDev.Name, HexToDecimal(param.Address));

            return new Result<bool, ManagmentParamCode>(true);
        }

        public Result<bool, ManagmentParamCode> _addParameters(string code, List<Parameter> parameters)
        {
            if (!IsEditable(code))
                return new Result<bool, ManagmentParamCode>(ManagmentParamCode.TemplateIsNotEditable, "not editable");

            var res = LoadTemplate(code);
            var _template = res.Data;
            if (res.IsError)
            {
                _template = new Template
                {
                    Parameters = new List<Parameter>(),
                    ParameterCategories = new ParameterCategory[0]
                };
            }

            // Each accepted parameter joins the list before the next is checked, so duplicates
            // within the batch are caught as well.
            foreach (var param in parameters)
            {
                var p = _template.Parameters.FirstOrDefault(x => x.Address == param.Address && x.BitmaskEnable == param.BitmaskEnable && x.BitmaskPosition == param.BitmaskPosition);
                if (p == null)
                {
                    if (CheckConfictByName(param.Name, param.Code, _template.Parameters))
                        return new Result<bool, ManagmentParamCode>(ManagmentParamCode.ParameterConflictName, "conflict name");

                    _template.Parameters.Add(param);
                }
                else
                    return new Result<bool, ManagmentParamCode>(ManagmentParamCode.AlreadyExist, "parameter already exist");
            }

            // One sort and one write for the whole batch, then one log entry per parameter.
            _template.Parameters = _template.Parameters.OrderBy(x => x.Address).ToList();
            _editableTemplateManager.EditTemplate(code, _template);

            var usedDev = GetUsedDevice(code);

            if (usedDev.Result)
                foreach (var p in parameters)
                    _deviceEventLog?.LogAddParameter(usedDev.Name, HexToDecimal(p.Address));

            return new Result<bool, ManagmentParamCode>(true);
        }

        /// <summary>
        /// Reads the address as unsigned hex, e.g. "1A" gives "26"; text that won't parse is
        /// reported to App Center Crashes and logged as "0".
        /// </summary>
        private string HexToDecimal(string hexStr)
        {
            if (uint.TryParse(hexStr, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out var num))
                return num.ToString();

            Crashes.TrackError(new Exception($"Can't parse hex address: {hexStr}"));
            return "0";
        }

        /// <summary>
        /// Compares only the first entry's value of each name dictionary; a parameter with the same
        /// Code never counts as a conflict, which lets an edit keep its own name.
        /// </summary>
        private bool CheckConfictByName(Dictionary<string, string> name, string code, List<Parameter> parameters)
           => parameters.Any(x => x.Name.FirstOrDefault().Value == name.FirstOrDefault().Value && x.Code != code);

        private Result<bool, ManagmentParamCode> _editParameter(string code, Parameter param)
        {
            if (!IsEditable(code))
                return new Result<bool, ManagmentParamCode>(ManagmentParamCode.TemplateIsNotEditable, "not editable");

            var res = LoadTemplate(code);
            var _template = res.Data;
            if (res.IsError)
            {
                _template = new Template
                {
                    Parameters = new List<Parameter>(),
                    ParameterCategories = new ParameterCategory[0]
                };
            }

            // Edits find the old parameter by Code, not by address, so the new version may move to
            // another address or bit.
            var p = _template.Parameters.FirstOrDefault(x => x.Code == param.Code);
            if (p == null)
                return new Result<bool, ManagmentParamCode>(ManagmentParamCode.NotFound, "parameter is not found");


            if (CheckConfictByName(param.Name, param.Code, _template.Parameters))
                return new Result<bool, ManagmentParamCode>(ManagmentParamCode.ParameterConflictName, "conflict name");

            // The old entry is swapped for the new one and the list re-sorted, keeping address
            // order.
            _template.Parameters.Remove(p);

            _template.Parameters.Add(param);
            _template.Parameters = _template.Parameters.OrderBy(x => x.Address).ToList();
            _editableTemplateManager.EditTemplate(code, _template);
            var usedDev = GetUsedDevice(code);
            if (usedDev.Result)
                if (p != null)
                    _deviceEventLog?.LogEditParameter(usedDev.Name, DeviceSettingsHelper.CheckChanges(p.ToModbusParameter(), param.ToModbusParameter()));
            // Notifies the owner after an edit is saved, even when no device uses the template.
            _paramChangedAction?.Invoke();
            return new Result<bool, ManagmentParamCode>(true);
        }

        public Result<bool, ManagmentParamCode> DeleteParameter(string code, Parameter param)
        {
            // Both databases are opened here before querying; GetUsedDevice later reads the device
            // manager that was opened in this step.
            if (_deviceDbManager.Open().IsError)
                return new Result<bool, ManagmentParamCode>(ManagmentParamCode.InternalError, "internal error");

            if (_channelDbManager.Open().IsError)
                return new Result<bool, ManagmentParamCode>(ManagmentParamCode.InternalError, "internal error");

            var resDev = _deviceDbManager.GetAllByMarked(false);
            if (resDev.IsError)
                return new Result<bool, ManagmentParamCode>(ManagmentParamCode.InternalError, "Get devices error");

            // Only the first unmarked device with this template code is checked for channels using
            // the parameter.
            var dev = resDev.Data.FirstOrDefault(x => x.TemplateCode == code);
            if (dev != null)
            {
                var resChannel = _channelDbManager.GetAllByMarked(false);
                if (resChannel.IsError)
                    return new Result<bool, ManagmentParamCode>(ManagmentParamCode.InternalError, "Get channels error");

                // A channel of that device bound to this parameter's Code blocks deletion.
                if (resChannel.Data.Any(x => x.DeviceId == dev.Id && x.ParamCode == param.Code))
                    return new Result<bool, ManagmentParamCode>(ManagmentParamCode.ParameterIsUsed, "Parameter is used!");
            }

            var res = LoadTemplate(code);
            // The channel check runs before the editability check, so a parameter in use is
            // reported as used even in a read-only template.
            if (!IsEditable(code))
                return new Result<bool, ManagmentParamCode>(ManagmentParamCode.TemplateIsNotEditable, "not editable");

            var _template = res.Data;
            if (res.IsError)
            {
                _template = new Template
                {
                    Parameters = new List<Parameter>(),
                    ParameterCategories = new ParameterCategory[0]
                };
            }

            // Deletion matches by address, bitmask flag and bit position, so only the bit field
            // passed in is removed when several share the address.
            var p = _template.Parameters.FirstOrDefault(x => x.Address == param.Address && x.BitmaskEnable == param.BitmaskEnable && x.BitmaskPosition == param.BitmaskPosition);
            if (p != null)
                _template.Parameters.Remove(p);

            // The template is written and the deletion logged even when no parameter matched.
            _editableTemplateManager.EditTemplate(code, _template);
            var usedDev = GetUsedDevice(code);
            if (usedDev.Result)
                _deviceEventLog?.LogDeleteParameter(usedDev.Name, HexToDecimal(param.Address));

            return new Result<bool, ManagmentParamCode>(true);
        }

        /// <summary>
        /// Result is false when the device query fails or no unmarked device uses the code; Name is
        /// then empty or null.
        /// </summary>
        private (bool Result, string Name) GetUsedDevice(string code)
        {
            var resDev = _deviceDbManager.GetAllByMarked(false);
            if (resDev.IsError)
                return (false, string.Empty);

            var dev = resDev.Data.FirstOrDefault(x => x.TemplateCode == code);

            return (dev != null, dev?.Name);
        }

        /// <summary>
        /// Case-insensitive substring test: "User_42" and "myuser" both count as editable.
        /// </summary>
        private bool IsEditable(string code)
            => code.ToLower().Contains("user");

        public Result<bool, ManagmentParamCode> EditParameter(string code, Parameter param)
           => _editParameter(code, param);

        public Result<Template> LoadTemplate(string code, bool fromFile = false)
        {
            // fromFile forces the editable store for any code; if that load throws for a code that
            // isn't editable, control falls through to the read-only lookup below.
            if (fromFile || IsEditable(code))
            {
                try
                {
                    return new Result<Template>(_editableTemplateManager.LoadTemplate(code));
                }
                catch (Exception)
                {
                    if (IsEditable(code))
                        return new Result<Template>(new Template { Parameters = new List<Parameter>(), ParameterCategories = new ParameterCategory[0] });
                }
            }

            // Read-only templates are found by exact match of the whole code against the supported
            // list.
            var templateCode = this.GetTemplates(DeviceFilter.All).FirstOrDefault(x => x.Code == code);
            if (templateCode == null)
                return new Result<Template>(new Error(1, "not found"));

            try
            {
                // Only each channel's value register becomes a parameter, and the resulting
                // Template gets no ParameterCategories.
                var res = (from JalmenexTemplateChannel channel in _readOnlyTemplateManager.LoadTemplate(templateCode).ToJalmenexInputDeviceTemplate(templateCode).Channels
                           select channel.ValueRegister.ToTemplateParameter());

                return new Result<Template>(new Template { Parameters = res.ToList() });
            }
            catch (Exception ex)
            {
                return new Result<Template>(new Error(1, ex.Message));
            }
        }

        /// <summary>
        /// Unlike LoadTemplate, the editable store is keyed by FullCode, the read-only one by
        /// DeviceCode only, and a read-only template is returned as loaded rather than rebuilt from
        /// channels.
        /// </summary>
        Result<Template> ITemplateManagmentFacade.LoadFullTemplate(TemplateCode code)
        {
            if (IsEditable(code.FullCode))
            {
                try
                {
                    return new Result<Template>(_editableTemplateManager.LoadTemplate(code));
                }
                catch (Exception)
                {
                    // Any failure to load a user template yields an empty one, never an error.
                    return new Result<Template>(new Template { Parameters = new List<Parameter>(), ParameterCategories = new ParameterCategory[0] });
                }
            }

            var templateCode = this.GetTemplates(DeviceFilter.All).FirstOrDefault(x => x.Code == code.DeviceCode);
            if (templateCode == null)
                return new Result<Template>(new Error(1, "not found"));

            try
            {
                return new Result<Template>(_readOnlyTemplateManager.LoadTemplate(templateCode));
            }
            catch (Exception)
            {
                return new Result<Template>(new Error(1, "not found"));
            }
        }

        public IEnumerable<ExtendedTemplateInfo> GetTemplates(DeviceFilter deviceFilter)
        {
            // Loads the supported list anew on every call; the flag passed to ExtendedTemplateInfo
            // is true only for a code that is exactly "user".
            List<ExtendedTemplateInfo> templates = _readOnlyTemplateManager.LoadSupportedTemplates().Select(x => new ExtendedTemplateInfo(x, x.Code == "user")).ToList();

            // Input-Output templates appear under both filters; All, and any other filter, returns
            // the full list.
            if (deviceFilter == DeviceFilter.Input)
                return templates.Where(x => x.Type == DeviceType.InputModule || x.Type == DeviceType.Input_Output);
            else if (deviceFilter == DeviceFilter.Output)
                return templates.Where(x => x.Type == DeviceType.OutputModule || x.Type == DeviceType.Input_Output);

            return templates;
        }

        public ExtendedTemplateInfo GetTemplateInfo(TemplateCode code)
            => GetTemplates(DeviceFilter.All).FirstOrDefault(x => x.Code == code.DeviceCode);

        /// <summary>
        /// These Modbus overloads convert the parameter to a template parameter and follow the same
        /// paths as the Parameter versions.
        /// </summary>
        public Result<bool, ManagmentParamCode> AddParameter(string code, ModbusParameter param)
            => _addParameter(code, param.ToTemplateParameter());

        public Result<bool, ManagmentParamCode> DeleteParameter(string code, ModbusParameter param)
            => this.DeleteParameter(code, param.ToTemplateParameter());

        public Result<bool, ManagmentParamCode> EditParameter(string code, ModbusParameter param)
           => this.EditParameter(code, param.ToTemplateParameter());


        /// <summary>
        /// The source may be read-only or editable; its loaded contents are added to the editable
        /// store, and the TemplateCode returned by Add identifies the copy.
        /// </summary>
        public Result<TemplateCode> CopyTemplate(string code)
        {
            var template = this.LoadTemplate(code);
            if (template.IsError)
                return new Result<TemplateCode>(template.ErrorCode, template.Message);

            return new Result<TemplateCode>(_editableTemplateManager.Add(code, template.Data));
        }

        public Result<IReadOnlyCollection<(TemplateCode, Template)>> GetAllDevicesTemplates()
        {
            var res = _deviceDbManager.GetAllByMarked(false);

            // Parse and then FullCode rebuild "code_udid" from the first and last pieces of each
            // device's stored template code.
            var templateCodes = res.Data.Select(x => TemplateCode.Parse(x.TemplateCode));
            var templatesAndCodes = new List<(TemplateCode, Template)>();
            foreach (var templateCode in templateCodes)
            {
                // Every device template is read from the editable store, read-only ones included.
                var template = _editableTemplateManager.LoadTemplate(templateCode.FullCode);
                templatesAndCodes.Add((templateCode, template));
            }

            return new Result<IReadOnlyCollection<(TemplateCode, Template)>>(templatesAndCodes);
        }

        public Result<bool> ImportDevicesTemplates(IReadOnlyCollection<(TemplateCode, Template)> templates)
        {
            // Clears the editable store before adding, so afterwards it holds exactly the imported
            // templates.
            _editableTemplateManager.RemoveAll();

            foreach (var template in templates)
                _editableTemplateManager.Add(template.Item1, template.Item2);

            return new Result<bool>(true);
        }

        #endregion


        public TemplateCode TempCode { get; private set; }
        public bool IsNewTemplateCode { get; private set; }

        /// <summary>
        /// Sets IsNewTemplateCode and keeps the new code in TempCode until the next call replaces
        /// it.
        /// </summary>
        public TemplateCode CreateTempUserTemplate()
        {
            IsNewTemplateCode = true;
            TempCode = _editableTemplateManager.Add("user", new Template
            {
                Parameters = new List<Parameter>(),
                ParameterCategories = new ParameterCategory[0]
            });
            return TempCode;
        }

        public TemplateCode CreateTempUserTemplate(string code)
        {
            IsNewTemplateCode = true;
            TempCode = _editableTemplateManager.Add(code, new Template
            {
                Parameters = new List<Parameter>(),
                ParameterCategories = new ParameterCategory[0]
            });
            return TempCode;
        }

        /// <summary>
        /// Deletes the stored template only; TempCode and IsNewTemplateCode are left unchanged.
        /// </summary>
        public void DeleteTempUserTemplate(TemplateCode code)
            => _editableTemplateManager.Delete(code);

        /// <summary>
        /// Clears only the flag; TempCode still holds the last created code.
        /// </summary>
        public void ResetTempUserTemplate()
            => IsNewTemplateCode = false;
    }
}
