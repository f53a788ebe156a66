/*
 * Converts a JSON array into a typed .NET array: targetType must be an array type, and each
 * element must be a JValue whose Value Convert.ChangeType can turn into the element type.
 */
using Newtonsoft.Json.Linq;
using System;

namespace Dralevio.JsonRPC
{
    internal static class JObjectConverter
    {
        internal static object ChangeType(JArray source, Type targetType)
        {
            var itemType = targetType.GetElementType();
            var array = Array.CreateInstance(itemType, source.Count);
            for (int i = 0; i < array.Length; i++)
            {
                var jValue = source[i] as JValue;
                array.SetValue(Convert.ChangeType(jValue.Value, itemType), i);
            }
            return array;
        }
    }
}
