/*
 * Covers templates. The first test reads the shipped list from embedded resources: the "user"
 * template is an editable input module over TCP and RTU, and the output filter offers only
 * "relay". The second test creates a user template, adds a parameter, edits it, deletes it and
 * then deletes the template. A separate EditableTemplateManager on the same folder confirms that
 * edits and deletions reach the files.
 */
using System;
using System.IO;
using System.Linq;
using Registrator.Core;
using Registrator.Core.Models;
using Registrator.Core.Models.TemplateModels;
using Registrator.Core.Service;
using Registrator.Core.Templates;
using Xunit;
using DataType = Registrator.Core.Common.DataType;

namespace Registrator.Tests.Core
{
    [Collection("Core registrator")]
    public class TemplateTests : IDisposable
    {
        private readonly CoreRig rig = new CoreRig();

        public void Dispose() => rig.Dispose();

        [Fact]
        public void The_shipped_user_template_loads_as_an_editable_input_module_over_tcp_and_rtu()
        {
            // A loader built the same way as in CoreRig, so it reads the same embedded list the
            // rig's templates use.
            var loader = new TemplatesLoader(new ResourceContentService("Registrator.Core.EmbeddedResource"), "TemplatesList.json");
            var info = loader.LoadSupportedTemplates().Single(t => t.Code == "user");
            Assert.Equal(DeviceType.InputModule, info.Type);
            Assert.Equal(new[] { Protocol.ModbusTCP, Protocol.ModbusRTU }, info.SupportedProtocols);
            Assert.NotNull(loader.LoadTemplate(info));

            var offered = rig.Templates.GetTemplates(DeviceFilter.Input).Single(t => t.Code == "user");
            Assert.True(offered.IsEditable);
            // Single asserts that the output filter offers exactly one template.
            Assert.Equal("relay", rig.Templates.GetTemplates(DeviceFilter.Output).Single().Code);
        }

        [Fact]
        public void A_user_template_with_a_parameter_is_created_edited_and_deleted()
        {
            var code = rig.Templates.CreateTempUserTemplate("user");
            var parameter = CoreRig.Holding("p1", 0x10, DataType.Int32, precision: 1, multiplier: 0.5);
            Assert.False(rig.Templates.AddParameter(code.FullCode, parameter).IsError);

            // Single fails unless the new template holds exactly one parameter.
            var stored = Assert.Single(rig.Templates.LoadTemplate(code.FullCode).Data.Parameters);
            // Address 0x10 is stored as the four hex digits "0010", and Int32 is stored as
            // "int32".
            Assert.Equal("0010", stored.Address);
            Assert.Equal("int32", stored.DeviceDataFormat);

            parameter.Multiplier = 2;
            // Changes the name in the dictionary the parameter already holds before the edit is
            // saved.
            parameter.Name["ru-RU"] = "Давление";
            var edited = rig.Templates.EditParameter(code.FullCode, parameter);
            Assert.False(edited.IsError, edited.Message);

            // The template lives in the app's template folder: a new manager reads the edit back.
            var reread = new EditableTemplateManager(new TestFileService(Path.Combine(rig.Root, "templates"))).LoadTemplate(code.FullCode);
            var p = Assert.Single(reread.Parameters);
            Assert.Equal(2, p.Multiplier);
            Assert.Equal("Давление", p.Name["ru-RU"]);
            // The stored form converts back to a ModbusParameter with the same type and byte
            // orders as the one added.
            Assert.Equal(DataType.Int32, p.ToModbusParameter().DataType);
            Assert.Equal(parameter.RegistersOrder, p.ToModbusParameter().RegistersOrder);
            Assert.Equal(parameter.BytesOrder, p.ToModbusParameter().BytesOrder);

            var deleted = rig.Templates.DeleteParameter(code.FullCode, parameter);
            Assert.False(deleted.IsError, deleted.Message);
            Assert.Empty(rig.Templates.LoadTemplate(code.FullCode).Data.Parameters);

            rig.Templates.DeleteTempUserTemplate(code);
            // After deletion a fresh manager no longer lists the template's code.
            Assert.DoesNotContain(new EditableTemplateManager(new TestFileService(Path.Combine(rig.Root, "templates"))).GetAllUids(),
                c => c.FullCode == code.FullCode);
        }
    }
}
