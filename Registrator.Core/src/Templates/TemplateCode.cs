/*
 * Holds a device template code and a udid, joined as "code_udid" in FullCode; Parse splits such a
 * string back into its two parts.
 */
using System;
using System.Linq;

namespace Registrator.Core.Templates
{
    public class TemplateCode
    {
        public string DeviceCode { get; }

        public string Udid { get; }

        public string FullCode { get; set; }

        public TemplateCode(string code, string udid = "")
        {
            this.DeviceCode = code;
            this.Udid = udid;
            FullCode = DeviceCode + "_" + Udid;
        }

        public static TemplateCode Parse(string fullCode)
        {
            // Only the first and last pieces are kept: "abc_123" gives DeviceCode "abc" and Udid
            // "123", and any middle pieces are dropped.
            var res = fullCode.Split('_');
            var code = res.FirstOrDefault();
            var udid = res.LastOrDefault();
            return new TemplateCode(code, udid);
        }

        public override string ToString()
            => this.FullCode;
    }
}
