/*
 * Supplies a filter item whose caption is the native-language name computed from Original, falling
 * back to a fixed two-character marker whenever that conversion throws.
 */
using Base;
using LightLib;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace FallbackItems
{
    class FallbackCaptionItem : FilterItem
    {
        public override string Caption
        {
            get
            {
                try
                {
                    return this.Original.ToNativeLanguageName();
                }
                catch (Exception)
                {
                    return "××";
                }
            }
        }
    }
}
