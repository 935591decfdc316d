using System;
using Microsoft.Win32;

namespace SyvoRix.VS10X.Common
{
    /// <summary>
    /// Options kept in HKCU under the key the marker reads its opacity from; read anew at each call.
    /// </summary>
    public class OptionsService
    {
        private const string _optionsKeyName = "Software\\SyvoRix\\VS10X\\CodeMap\\Options";

        /// <summary>
        /// True when the key or the value is absent.
        /// </summary>
        public bool MethodBlockHighlightEnabled
        {
            get
            {
                try
                {
                    using (var key = Registry.CurrentUser.OpenSubKey(_optionsKeyName))
                    {
                        var value = key == null ? null : key.GetValue("MethodBlockHighlightEnabled");
                        return value == null || Convert.ToBoolean(value);
                    }
                }
                catch (Exception exc)
                {
                    Xout.LogExc(exc);
                    return true;
                }
            }
        }
    }
}
