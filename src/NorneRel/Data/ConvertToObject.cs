/*
 * Rebuilds an object of type T from flat string key/values, each key being built with
 * ConverterUtility.CreateKey from the root name and field names. ConvertTo asks kvCallback for
 * each key, and RecursiveUnFlatten picks a parser from ConverterUtility.GetConvertType. Primitives
 * go through Convert.ChangeType, arrays and lists are split into tokens parsed one by one, and
 * ForceParse objects, dictionaries and other types go through the serializer. Plain nested objects
 * are not looked up as one key; instead their fields are read under extended keys, recursively. A
 * result comes back only if at least one key was found.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using NorneRel;


namespace NorneRel.Data
{
    public class ConvertToObject<T> : DataConverter<T> where T : new()
    {
        private IDataSerializer serializer = DataSerializer.GetSerializer();
        public ConvertToObject(string rootName)
            : base(rootName)
            {
        }

        /// <summary>
        /// If kvCallback returns null for every key, the result is default(T) (null for a class)
        /// rather than an empty instance, so callers can tell stored data from no data.
        /// </summary>
        public T ConvertTo(Func<string, string> kvCallback)
        {
            var flag = false;
            T localData = new T();
            foreach (var field in fieldArr)
            {
                var valueKey = ConverterUtility.CreateKey(rootName, field.Name);
                flag = RecursiveUnFlatten(valueKey, field, localData, kvCallback) ? true : flag;
            }
            if (!flag)
            {
                return default(T);
            }
            return localData;
        }

        /// <summary>
        /// Converts with the current culture, whereas array and list elements in ParseObject use
        /// the invariant culture.
        /// </summary>
        private void ParseField(string key, FieldInfo field, object localData, string value)
        {
            var fieldValue = Convert.ChangeType(value, field.FieldType);
            field.SetValue(localData, fieldValue);
        }

        /// <summary>
        /// The array is sized to the token count, so an empty token list gives a zero-length array,
        /// not null.
        /// </summary>
        private void ParseArrayField(string key, FieldInfo field, object localData, string value)
        {
            var tokens = ConverterUtility.Split(value);
            var type = field.FieldType.GetElementType();
            var isObjectFlag = ConverterUtility.IsPrimitive(type) == false;
            var arr = Array.CreateInstance(type, tokens.Length); ;
            for (var i = 0; i < tokens.Length; i++)
            {
                var v = ParseObject(isObjectFlag, tokens[i], type);
                arr.SetValue(v, i);
            }
            field.SetValue(localData, arr);
        }

        /// <summary>
        /// Non-primitive tokens are first deserialized without a type hint; if that yields null or
        /// an incompatible type, they are deserialized again as elementType. Primitive tokens use
        /// invariant culture, so "153.2" parses to 153.2 whatever the device locale.
        /// </summary>
        private object ParseObject(bool isObjectFlag, string rawString, Type elementType)
        {
            object v;
            if (isObjectFlag)
            {
                v = serializer.Deserialize(rawString);
                if (v == null || elementType.IsAssignableFrom(v.GetType()) == false)
                {
                    v = serializer.Deserialize(rawString, elementType);
                }

            }
            else
            {
                v = Convert.ChangeType(rawString, elementType, System.Globalization.CultureInfo.InvariantCulture);
            }
            return v;
        }

        /// <summary>
        /// Primitive lists split on ',' explicitly, object lists use the default Split. An existing
        /// list instance is cleared and refilled rather than replaced; a null token array leaves
        /// the list empty but still assigned.
        /// </summary>
        private void ParseListField(string key, FieldInfo field, object localData, string value)
        {
            var fieldValue = field.GetValue(localData);
            var subType = field.FieldType.GetGenericArguments()[0];
            var isObjectFlag = ConverterUtility.IsPrimitive(subType) == false;
            string[] tokens;
            if (isObjectFlag)
            {
                tokens = ConverterUtility.Split(value);
            }
            else
            {
                tokens = ConverterUtility.Split(value, ',');
            }

            var list = fieldValue as System.Collections.IList;
            if (list != null)
            {
                list.Clear();
            }
            else
            {
                list = Activator.CreateInstance(field.FieldType) as IList;

            }
            if (tokens != null)
            {
                for (var i = 0; i < tokens.Length; i++)
                {
                    var v = ParseObject(isObjectFlag, tokens[i], subType);
                    list.Add(v);
                }
            }
            field.SetValue(localData, list);
        }

        private void ParseObjectField(string key, FieldInfo field, object localData, string value)
        {
            var type = field.FieldType;
            var isObjectFlag = ConverterUtility.IsPrimitive(type) == false;
            var v = ParseObject(isObjectFlag, value, type);
            field.SetValue(localData, v);
        }

        /// <summary>
        /// Returns true when this field or any nested field had a stored value. For a primitive, an
        /// empty string still counts as found but leaves the field at its default.
        /// </summary>
        private bool RecursiveUnFlatten(string key, FieldInfo field, object localData, Func<string, string> kvCallback)
        {
            var memberType = field.FieldType;
            var convertType = ConverterUtility.GetConvertType(memberType);
            var memberIsObjectFlag = false;

            if (convertType == ConverterUtility.ConvertType.OBJECT)
            {
                memberIsObjectFlag = field.GetCustomAttributes(typeof(ForceParse), false).Length > 0;
            }

            // Only leaf values and ForceParse objects are read as one key; other objects are
            // rebuilt field by field below.
            if (convertType != ConverterUtility.ConvertType.OBJECT || memberIsObjectFlag)
            {
                string strValue = kvCallback(key);
                if (strValue != null)
                {
                    switch (convertType)
                    {
                        case ConverterUtility.ConvertType.PRIMITIVE:
                            {
                                if (string.IsNullOrEmpty(strValue) == false)
                                {
                                    ParseField(key, field, localData, strValue);
                                }
                                break;
                            }
                        case ConverterUtility.ConvertType.ARRAY:
                            {
                                ParseArrayField(key, field, localData, strValue);
                                break;
                            }
                        case ConverterUtility.ConvertType.LIST:
                            {
                                ParseListField(key, field, localData, strValue);
                                break;
                            }
                        case ConverterUtility.ConvertType.OBJECT:
                        // Dictionaries and any other convert type also land here and are parsed as
                        // single objects.
                        default:
                            {
                                ParseObjectField(key, field, localData, strValue);
                                break;
                            }
                    }
                    return true;
                }
                return false;
            }
            else
            {
                var nestedType = memberType;

                var nestedFields = nestedType.GetFields();
                var fieldValue = field.GetValue(localData);
                var returnValue = false;
                if (fieldValue == null)
                {
                    // The nested type needs a public parameterless constructor for
                    // Activator.CreateInstance.
                    fieldValue = Activator.CreateInstance(field.FieldType);
                }
                foreach (var nestedField in nestedFields)
                {
                    string nestedValueKey = ConverterUtility.CreateKey(key, nestedField.Name);
                    returnValue = RecursiveUnFlatten(nestedValueKey, nestedField, fieldValue, kvCallback) ? true : returnValue;
                }

                // Writing back is needed for struct fields, since GetValue returned a boxed copy.
                // Nothing is assigned when no nested key was found, so the field keeps what T's
                // constructor set.
                if (returnValue)
                {
                    field.SetValue(localData, fieldValue);
                }
                return returnValue;
            }
        }


    }
}
