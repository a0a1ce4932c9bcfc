using NorneRel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Globalization;
using UnityEngine;
using System.Text;

namespace NorneRel.Data
{
    /// <summary>
    /// Converts a given data object to key values with a predefined root key name.
    /// </summary>
    public class ConvertToKV<T> : DataConverter<T> where T : new()
    {
        private IDataSerializer serializer = DataSerializer.GetSerializer();
        public ConvertToKV(string rootName)
            : base(rootName)
        {
        }

        /// <summary>
        /// Converts a given data object to string based key value data, regardless of data structure
        /// to be used in data storage which only supports key values such as PlayerPrefs
        /// </summary>
        public void Convert(T data, Action<string, object, Scope> callback)
        {
            if (data == null)
            {
                Debug.LogWarning(string.Format("DataConverter<{0}> | data to flatten is null.", typeof(T).ToString()));
            }

            // Each top-level field is keyed by rootName plus its name and starts from the
            // converter's default scope. The callback fires once per leaf value, in field order.
            foreach (var field in fieldArr)
            {
                string valueKey = ConverterUtility.CreateKey(rootName, field.Name);
                RecursiveFlatten(valueKey, field, data, callback, defaultScope);
            }
        }

        private string ObjectToString(object member)
        {
            return serializer.Serialize(member);
        }

        /// <summary>
        /// Joins elements into one bracketed string, e.g. int[] {1, 2, 3} becomes "[1,2,3]" and an
        /// empty collection becomes "[]". Non-primitive elements are serialized first, so their own
        /// commas end up inside the joined text.
        /// </summary>
        private string ArrayToString(object member)
        {
            var collectionList = new List<string>();
            foreach (var v in member as IEnumerable)
            {
                var isPrimitive = ConverterUtility.IsPrimitive(v.GetType());
                string strV;
                if (isPrimitive == false)
                {
                    strV = serializer.Serialize(v);
                }
                else
                {
                    strV = System.Convert.ToString(v, CultureInfo.InvariantCulture);
                }
                collectionList.Add(strV);

            }
            var joined = string.Join(",", collectionList.ToArray());
            string kvValue = "[" + joined + "]";
            return kvValue;
        }

        /// <summary>
        /// Simple way of converting a class like below to key values.
        /// 
        /// public class EquipmentData
        /// {
        ///     public string EquipmentName;
        ///     public int EquipmentLevel;
        ///     public float EquipmentDefence;
        /// }
        /// 
        /// EquipmentData data = new EquipmentData()
        /// {
        ///     EquipmentName = "Ironman Helmet",
        ///     EquipmentLevel = 7,
        ///     EquipmentDefence = 153.2f,
        /// };
        /// 
        /// var converter = new ConvertToKV<EquipmentData>("Equipment");
        /// converter.Convert(data, (key, value, scope) => { ... });
        /// 
        /// the callback receives one value per field, keyed by the root name and the field name.
        /// Collections are passed as "[a,b,c]" strings, dictionaries and objects marked with ForceParse
        /// are serialized, other nested objects are flattened recursively.
        /// </summary>
        private void RecursiveFlatten(string valueKey, FieldInfo field, object member, Action<string, object, Scope> callback, Scope defaultScope)
        {
            var memberType = field.FieldType;
            // ForceParse only matters for OBJECT fields. There it stores the whole object as one
            // serialized value instead of one key per field.
            var memberIsObjectFlag = field.GetCustomAttributes(typeof(ForceParse), false).Length > 0;
            var convertType = ConverterUtility.GetConvertType(memberType);
            switch (convertType)
            {
                case ConverterUtility.ConvertType.PRIMITIVE:
                    {
                        var memberValue = field.GetValue(member);
                        var scope = ConverterUtility.GetScope(field, defaultScope);
                        // Primitive values reach the callback as they are, unconverted, including
                        // null strings.
                        callback(valueKey, memberValue, scope);
                        break;
                    }
                case ConverterUtility.ConvertType.ARRAY:
                case ConverterUtility.ConvertType.LIST:
                    {
                        var memberValue = field.GetValue(member);
                        string rawValue;
                        // A null collection is passed as a null value, which keeps it distinct
                        // from an empty one, which gives "[]".
                        if (memberValue != null)
                        {
                            rawValue = ArrayToString(memberValue);
                        }
                        else
                        {
                            rawValue = null;
                        }
                        var scope = ConverterUtility.GetScope(field, defaultScope);
                        callback(valueKey, rawValue, scope);
                        break;
                    }
                case ConverterUtility.ConvertType.DICTIONARY:
                    {
                        var memberValue = field.GetValue(member);
                        // Dictionaries are always stored whole as serialized text and are never
                        // flattened.
                        string rawValue = ObjectToString(memberValue);
                        var scope = ConverterUtility.GetScope(field, defaultScope);
                        callback(valueKey, rawValue, scope);
                        break;
                    }
                case ConverterUtility.ConvertType.OBJECT:
                    {
                        if (memberIsObjectFlag)
                        {
                            var scope = ConverterUtility.GetScope(field, defaultScope);
                            var memberValue = field.GetValue(member);
                            string rawValue = ObjectToString(memberValue);
                            callback(valueKey, rawValue, scope);
                            break;
                        }
                        else
                        {
                            var nestedType = memberType;
                            // Nested fields take the nested type's scope, falling back to the
                            // current default, while their keys keep extending the parent key.
                            var nestedDefaultScope = ConverterUtility.GetScope(nestedType, defaultScope);
                
                            // Type.GetFields returns only public fields, so non-public fields of
                            // nested objects are never written.
                            var childFields = nestedType.GetFields();
                            foreach (var childField in childFields)
                            {
                                string childValueKey = ConverterUtility.CreateKey(valueKey, childField.Name);
                                var memberValue = field.GetValue(member);
                                if (memberValue != null)
                                {
                                    RecursiveFlatten(childValueKey, childField, memberValue, callback, nestedDefaultScope);
                                }
                                else
                                {
                                    // For a null nested object, each direct field still gets its
                                    // key with a null value and the parent field's scope. Deeper
                                    // levels are not visited.
                                    var scope = ConverterUtility.GetScope(field, defaultScope);
                                    callback(childValueKey, null, scope);
                                }
                            }
                        }
                        break;
                    }
            }


        }
    }
}
