/*
 * Holds one shared ObjectToImageConverter in a static read-only field, so markup can reference a
 * single instance.
 */
using System.Windows;
using System.Windows.Controls;
using System.Printing;
using System;
using System.Windows.Markup;
using IxbeZo.Constants;
using IxbeZo.Data.Storage;

namespace IxbeZo.Converter
{
    public static class StaticConverters
    {
        public readonly static ObjectToImageConverter ObjectToImageConverter = new ObjectToImageConverter();
    }
}
