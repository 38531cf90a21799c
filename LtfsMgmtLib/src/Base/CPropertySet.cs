/*
 * Holds a typed bag of named values. Each subclass declares its allowed keys, with an
 * assembly-qualified type name per key, through GetClassKeySet; the constructors merge those keys
 * into m_roKeySet, and the values live in m_roValueSet. SetValue and CopyValuesFrom store a value
 * only if its key is declared and the value is an instance of the declared type. The typed getters
 * fall back to a caller default when the stored value is missing or of another type. Deep copies
 * go through a DataContractSerializer round trip, which KeySetTable and ValueSetTable use so
 * callers get copies rather than the live tables.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

namespace LtfsMgmtLib.Base
{
    [DataContract]
    public class CPropertySet
    {
        [DataMember]
        protected Hashtable m_roValueSet = new Hashtable();

        [DataMember]
        protected Dictionary<string, string> m_roKeySet = new Dictionary<string, string>();

        public CPropertySet()
        {
            // GetClassKeySet is virtual and called from this base constructor, so an override runs
            // before the derived class's own constructor body and must not rely on instance fields
            // set there.
            AddKeySet(m_roKeySet, GetClassKeySet());
        }

        public CPropertySet(IDictionary roSrc)
        {
            AddKeySet(m_roKeySet, GetClassKeySet());
            // Only declared keys are taken from roSrc. Other entries in roSrc are ignored, and
            // declared keys that are missing or null in roSrc stay unset.
            foreach (string strKey in m_roKeySet.Keys)
            {
                object ro = roSrc[strKey];
                if (null == ro)
                    continue;

                try
                {
                    string strTypeName = m_roKeySet[strKey];
                    Type oType = Type.GetType(strTypeName, true);
                    // Convert.ChangeType lets, for example, the string "3" under an Int32 key
                    // become the int 3. An unconvertible value or an unresolvable type name
                    // throws, and the catch swallows it, so that key simply stays unset.
                    object roCovert = Convert.ChangeType(ro, oType);
                    m_roValueSet[strKey] = roCovert;
                }
                catch (Exception e)
                {
                    string strMessage = e.Message;
                }
            }
        }

        public CPropertySet(CPropertySet roSrc)
        {
            AddKeySet(m_roKeySet, GetClassKeySet());
            // ValueSetTable is a serialized copy, so values are not shared with roSrc. Keys this
            // class declares but roSrc lacks get null.
            Hashtable srcValueSet = roSrc.ValueSetTable;
            foreach (string strKey in m_roKeySet.Keys)
            {
                m_roValueSet[strKey] = srcValueSet[strKey];
            }
        }

        public Dictionary<string, string> KeySetTable
        {
            get { return (Dictionary<string, string>)CopyObject(m_roKeySet); }
        }

        public Hashtable ValueSetTable
        {
            get { return (Hashtable)CopyObject(m_roValueSet); }
        }

        /// <summary>
        /// Makes a deep copy by writing the object to a memory stream and reading it back; null
        /// gives null. For a dictionary, the runtime types of its values are passed as known types
        /// so that values held as object, as in the Hashtable, can be written and read back. A type
        /// the serializer cannot handle throws.
        /// </summary>
        public static object CopyObject(object roSrc)
        {
            object roDest = null;
            if (false == ReferenceEquals(roSrc, null))
            {
                List<Type> roKnownTypes = new List<Type>();
                IDictionary roDict = roSrc as IDictionary;
                if (null != roDict)
                {
                    foreach (object roItem in roDict.Values)
                    {
                        if (null != roItem && false == roKnownTypes.Contains(roItem.GetType()))
                            roKnownTypes.Add(roItem.GetType());
                    }
                }
                using (MemoryStream m = new MemoryStream())
                {
                    DataContractSerializer ser = new DataContractSerializer(roSrc.GetType(), roKnownTypes);
                    ser.WriteObject(m, roSrc);
                    m.Position = 0;
                    roDest = ser.ReadObject(m);
                }
            }
            return roDest;
        }

        /// <summary>
        /// Adds into roKeySetTable in place and returns the same instance so calls can chain. A key
        /// already present makes Dictionary.Add throw ArgumentException, so a subclass cannot
        /// declare a key its base already has.
        /// </summary>
        protected static Dictionary<string, string> AddKeySet(Dictionary<string, string> roKeySetTable, Dictionary<string, string> roAddKeySet)
        {
            foreach (KeyValuePair<string, string> pair in roAddKeySet)
            {
                roKeySetTable.Add(pair.Key, pair.Value);
            }
            return roKeySetTable;
        }

        /// <summary>
        /// Null on both sides counts as equal and null on one side as different; otherwise
        /// object.Equals decides. For example, a boxed Int32 3 equals another boxed Int32 3 but not
        /// a UInt32 3.
        /// </summary>
        public static bool ValuesEqual(CPropertySet ro1, CPropertySet ro2, IEnumerable<string> roKeyNames)
        {
            foreach (string strKeyName in roKeyNames)
            {
                object o1 = ro1.GetValue(strKeyName, null);
                object o2 = ro2.GetValue(strKeyName, null);
                if (ReferenceEquals(o1, null))
                {
                    if (ReferenceEquals(o2, null))
                    {
                        continue;
                    }
                    else
                    {
                        return false;
                    }
                }
                if (ReferenceEquals(o2, null))
                {
                    return false;
                }
                if (false == o1.Equals(o2))
                {
                    return false;
                }
            }
            return true;
        }

        public void CopyValuesFrom(CPropertySet roSrc, IEnumerable<string> roKeyNames)
        {
            foreach (string strKeyName in roKeyNames)
            {
                object roValue = roSrc.GetValue(strKeyName, null);
                // Values failing the check against this object's key set, including null, are
                // skipped, and the old value is kept.
                if (IsValidValueForKey(strKeyName, roValue))
                {
                    SetValue(strKeyName, CopyObject(roValue));
                }
            }
        }

        /// <summary>
        /// The base declares no keys. Overrides call this and add their own keys with AddKeySet.
        /// </summary>
        protected virtual Dictionary<string, string> GetClassKeySet()
        {
            return new Dictionary<string, string>();
        }

        public bool IsValidKey(string strKey)
        {
            string strEntry;
            bool bResult = m_roKeySet.TryGetValue(strKey, out strEntry);
            // A key counts as declared only if it is present with a non-empty type name.
            return (bResult && strEntry != null && 0 < strEntry.Length);
        }

        public bool IsValidValueForKey(string strKey, object roValue)
        {
            if (false == IsValidKey(strKey))
                return false;

            // With throwOnError false, an unresolvable name gives null, which makes every value
            // invalid for that key. IsInstanceOfType(null) is false, so null is never a valid
            // value.
            Type oType = Type.GetType(m_roKeySet[strKey], false);

            return (false == ReferenceEquals(oType, null) && oType.IsInstanceOfType(roValue));
        }

        public bool IsValidValue(string strKey)
        {
            object ro = m_roValueSet[strKey];
            return IsValidValueForKey(strKey, ro);
        }

        public bool IsValueInstanceOfType(string strKey, Type roType)
        {
            object roValue = m_roValueSet[strKey];
            return (false == ReferenceEquals(roType, null) &&
                    false == ReferenceEquals(roValue, null) &&
                    roType.IsInstanceOfType(roValue));
        }

        /// <summary>
        /// A stored null and a missing key both yield roDefaultValue.
        /// </summary>
        public object GetValue(string strKey, object roDefaultValue = null)
        {
            object ro = m_roValueSet[strKey];
            if (false == ReferenceEquals(ro, null))
            {
                return ro;
            }
            else
            {
                return roDefaultValue;
            }
        }

        public void SetValue(string strKey, object roValue)
        {
            // Invalid keys and mistyped values are dropped without an error. For example, storing
            // a long 5 under an Int32 key leaves the old value in place.
            if (IsValidValueForKey(strKey, roValue))
            {
                m_roValueSet[strKey] = roValue;
            }
        }

        public bool GetBoolValue(string strKey, bool bDefault = false)
        {
            // IsValidValue checks the declared type and IsValueInstanceOfType checks the requested
            // one, so a key declared as String read through GetBoolValue returns bDefault.
            if (IsValidValue(strKey) && IsValueInstanceOfType(strKey, typeof(System.Boolean)))
            {
                object ro = m_roValueSet[strKey];
                return (Boolean)ro;
            }
            else
            {
                return bDefault;
            }
        }

        public int GetIntValue(string strKey, int nDefault = 0)
        {
            if (IsValidValue(strKey) && IsValueInstanceOfType(strKey, typeof(System.Int32)))
            {
                object ro = m_roValueSet[strKey];
                return (Int32)ro;
            }
            else
            {
                return nDefault;
            }
        }

        public UInt32 GetUInt32Value(string strKey, UInt32 dwDefault = 0)
        {
            if (IsValidValue(strKey) && IsValueInstanceOfType(strKey, typeof(System.UInt32)))
            {
                object ro = m_roValueSet[strKey];
                return (UInt32)ro;
            }
            else
            {
                return dwDefault;
            }
        }

        public String GetStringValue(string strKey, String strDefault = "")
        {
            if (IsValidValue(strKey) && IsValueInstanceOfType(strKey, typeof(System.String)))
            {
                object ro = m_roValueSet[strKey];
                return (String)ro;
            }
            else
            {
                return strDefault;
            }
        }

        public override int GetHashCode()
        {
            // From the values, as Equals compares them; a null value counts as none.
            int nHash = 0;
            foreach (DictionaryEntry roEntry in m_roValueSet)
            {
                // XOR-ing one term per key makes the result independent of Hashtable enumeration
                // order, just as Equals is.
                nHash ^= ReferenceEquals(roEntry.Value, null) ? 0 : roEntry.Key.GetHashCode() ^ roEntry.Value.GetHashCode();
            }
            return nHash;
        }

        public override bool Equals(object ro)
        {
            if (ReferenceEquals(ro, null))
            {
                // ReferenceEquals(this, null) is false inside an instance call, so comparing with
                // null gives false.
                return ReferenceEquals(this, null);
            }

            CPropertySet src1 = this;
            // Only values are compared: two different subclasses, or different key sets, compare
            // equal if their values match.
            CPropertySet src2 = ro as CPropertySet;

            if (ReferenceEquals(src2, null))
            {
                return false;
            }

            // Iterates the union of both key sets, so a key present on only one side counts as
            // equal only if its value there is null.
            foreach (string strKey in src1.m_roValueSet.Keys.Cast<string>().Union(src2.m_roValueSet.Keys.Cast<string>()))
            {
                object val1 = src1.m_roValueSet[strKey];
                object val2 = src2.m_roValueSet[strKey];
                if (ReferenceEquals(val1, null))
                {
                    if (ReferenceEquals(val2, null))
                    {
                        continue;
                    }
                    else
                    {
                        return false;
                    }
                }

                if (ReferenceEquals(val2, null))
                {
                    return false;
                }

                if (false == val1.Equals(val2))
                {
                    return false;
                }
            }

            return true;
        }

        public override string ToString()
        {
            System.Text.StringBuilder osb = new System.Text.StringBuilder();
            osb.Append(GetType().Name);
            osb.Append("{");
            int cnt = 0;
            // Hashtable order is unspecified, so keys may appear in any order, for example
            // "CScsiAddress{lun=0,host=2,...}".
            foreach (string strKey in m_roValueSet.Keys)
            {
                if ((++cnt) > 1)
                {
                    osb.Append(",");
                }
                object ro = m_roValueSet[strKey];
                string strStr = ReferenceEquals(ro, null) ? "null" : ro.ToString();
                osb.AppendFormat(
                    "{0}={1}",
                    strKey,
                    strStr
                );
            }
            osb.Append("}");
            return osb.ToString();
        }
    }
}
