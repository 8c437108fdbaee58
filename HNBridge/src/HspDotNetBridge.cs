using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace HNBridge
{
    /// <summary>
    /// Public command surface for the script side. Every command works on HNBStack.CurrentClsObj
    /// and reports its outcome through HNBStack.LastStatus instead of throwing. Results go to
    /// LastObject and caught exceptions go to HNBStack.Exception.
    /// </summary>
    public class HspDotNetBridge
    {
        #region HDN APIList
        public string GetHDNStatus()
        {
            if (string.IsNullOrEmpty(HNBStack.LastStatus))
            {
                return "hdn://NULL";
            }
            else
            {
                return HNBStack.LastStatus;
            }
        }
        /// <summary>
        /// The script side receives the result only as its ToString() text.
        /// </summary>
        public string GetLastReturnValue()
        {
            if (HNBStack.LastObject == null)
            {
                return "hdn://NULL";
            }
            else
            {
                // Only the text form crosses back to the script; for an object whose type does not
                // override ToString, that text is the type's full name.
                return HNBStack.LastObject.ToString();
            }
        }
        public string GetLastException(string p1)
        {
            return "hdn://NOT_IMPLEMENTED";
        }
        /// <summary>
        /// Returns the last caught exception, which stays in place after later successful commands.
        /// So it may belong to an earlier call.
        /// </summary>
        public string GetLastException()
        {
            if (HNBStack.Exception == null)
            {
                return "hdn://NULL";
            }
            else
            {
                return HNBStack.Exception.ToString();
            }
        }
        /// <summary>
        /// Makes a named stored object current. The entry is not removed from ClassObjects. An
        /// unknown name leaves CurrentClsObj as it was and sets FAILED without recording an
        /// exception.
        /// </summary>
        public void TakeUp(string p1)
        {
            if (HNBStack.ClassObjects.ContainsKey(p1))
            {
                HNBStack.CurrentClsObj = HNBStack.ClassObjects[p1];
                HNBStack.LastStatus = "hdn://SUCCESS";
                return;
            }
            HNBStack.LastStatus = "hdn://FAILED";
            return;
        }
        /// <summary>
        /// Parks the current object under p1, replacing any object already stored under that name,
        /// and leaves CurrentClsObj null. Called while CurrentClsObj is already null, it stores
        /// null under the name. Until a TakeUp, commands that read CurrentClsObj's members throw
        /// inside their try block and report FAILED.
        /// </summary>
        public void TakeDown(string p1)
        {
            if (HNBStack.ClassObjects.ContainsKey(p1))
            {
                // The existing entry is removed first because Dictionary.Add throws on a duplicate
                // key.
                HNBStack.ClassObjects.Remove(p1);
            }
            HNBStack.ClassObjects.Add(p1, HNBStack.CurrentClsObj);
            HNBStack.CurrentClsObj = null;
            HNBStack.LastStatus = "hdn://SUCCESS";
            return;
        }
        /// <summary>
        /// Leaves LastStatus unchanged, whether or not the name existed.
        /// </summary>
        public void Remove(string p1)
        {
            // Only the dictionary entry goes; if the same object is also current, CurrentClsObj
            // keeps it.
            if (HNBStack.ClassObjects.ContainsKey(p1))
            {
                HNBStack.ClassObjects.Remove(p1);
            }
            return;
        }
        /// <summary>
        /// Converts LastObject in place to the type named by p2. p1, p3 and p4 give the assembly
        /// name, version and public key token, and are used only when all three are non-empty. p5,
        /// when given, is an assembly file path to load from.
        /// </summary>
        public void CastTo(string p1, string p2, string p3, string p4, string p5)
        {
            try
            {
                Type type = null;
                if (!string.IsNullOrEmpty(p1) && !string.IsNullOrEmpty(p3) && !string.IsNullOrEmpty(p4))
                {
                    if (string.IsNullOrEmpty(p5))
                    {
                        type = Type.GetType(string.Format("{0}, {1}, Version={2}, Culture=neutral, PublicKeyToken={3}", p2, p1, p3, p4));
                    }
                    else
                    {
                        // With a path, the loaded assembly decides where the type is looked up,
                        // and the name, version and token parts are not used.
                        Assembly assembly = Assembly.LoadFrom(p5);
                        type = assembly.GetType(p2);
                    }
                }
                else
                {
                    if (string.IsNullOrEmpty(p5))
                    {
                        // Type.GetType returns null rather than throwing for a name it cannot
                        // find, and a name that is not assembly-qualified is searched only in the
                        // calling assembly and the core library.
                        type = Type.GetType(p2);
                    }
                    else
                    {
                        Assembly assembly = Assembly.LoadFrom(p5);
                        type = assembly.GetType(p2);
                    }
                }
                // Convert.ChangeType needs a value that implements IConvertible and can convert; a
                // null type or a value that won't convert throws, and the command reports FAILED
                // with LastObject unchanged. A boxed Int32 5 cast to System.Int64 becomes a boxed
                // Int64 5, and the string "12" cast to System.Int32 becomes 12.
                HNBStack.LastObject = Convert.ChangeType(HNBStack.LastObject, type);
                HNBStack.LastStatus = "hdn://SUCCESS";
                return;
            }
            catch (Exception ex)
            {
                HNBStack.Exception = ex;
            }
            HNBStack.LastStatus = "hdn://FAILED";
            return;
        }
        /// <summary>
        /// Puts the last result into the current object, for example after CastTo or a method that
        /// returns an object. CurrentClsObj is never null here: after TakeDown it is a new empty
        /// object.
        /// </summary>
        public void ToInstance()
        {
            // This makes a value produced by GetField, InvokeMethod or CastTo the object that
            // later member commands use; Class is not changed, so it must still describe that
            // value for field, property and method lookups to fit. With no current object, the
            // NullReferenceException reaches the caller instead of becoming a FAILED status.
            HNBStack.CurrentClsObj.Instance = HNBStack.LastObject;
            HNBStack.LastStatus = "hdn://SUCCESS";
            return;
        }
        /// <summary>
        /// Resolves a Type and stores it as the current object's Class; no instance is created.
        /// When LoadAssembly has set Assembly, the type is looked up in that assembly only and p1,
        /// p3 and p4 are ignored; otherwise the same name rules as CastTo apply. Any earlier Class
        /// is overwritten, also by null when the name resolves to nothing.
        /// </summary>
        public void CreateClassObject(string p1, string p2, string p3, string p4)
        {
            try
            {
                if (!string.IsNullOrEmpty(p1) && !string.IsNullOrEmpty(p3) && !string.IsNullOrEmpty(p4))
                {
                    if (HNBStack.CurrentClsObj.Assembly == null)
                    {
                        HNBStack.CurrentClsObj.Class = Type.GetType(string.Format("{0}, {1}, Version={2}, Culture=neutral, PublicKeyToken={3}", p2, p1, p3, p4));
                    }
                    else
                    {
                        HNBStack.CurrentClsObj.Class = HNBStack.CurrentClsObj.Assembly.GetType(p2);
                    }
                }
                else
                {
                    if (HNBStack.CurrentClsObj.Assembly == null)
                    {
                        HNBStack.CurrentClsObj.Class = Type.GetType(p2);
                    }
                    else
                    {
                        HNBStack.CurrentClsObj.Class = HNBStack.CurrentClsObj.Assembly.GetType(p2);
                    }
                }
                // Assembly.GetType and Type.GetType(string) return null for an unknown name, so
                // this check, not the catch block, turns a bad name into FAILED, and no exception
                // is recorded for it.
                if (HNBStack.CurrentClsObj.Class != null)
                {
                    HNBStack.LastStatus = "hdn://SUCCESS";
                    return;
                }
            }
            catch (Exception ex)
            {
                HNBStack.Exception = ex;
            }
            HNBStack.LastStatus = "hdn://FAILED";
            return;
        }
        /// <summary>
        /// With no arguments the parameterless constructor is used. Otherwise the constructor is
        /// chosen from the runtime types of the parsed values.
        /// </summary>
        public void CreateInstance(params string[] p1)
        {
            try
            {
                // Class comes from CreateClassObject; without it the status is NULL rather than
                // FAILED and Exception is left alone.
                if (HNBStack.CurrentClsObj.Class == null)
                {
                    HNBStack.LastStatus = "hdn://NULL";
                    return;
                }
                if (p1.Length == 0)
                {
                    // Needs a public parameterless constructor, or a value type; otherwise
                    // MissingMethodException is stored in Exception and FAILED is reported.
                    HNBStack.CurrentClsObj.Instance = Activator.CreateInstance(HNBStack.CurrentClsObj.Class);
                }
                else
                {
                    var prms = new List<object>();
                    foreach (var pr in p1)
                    {
                        SetPrimitivePrms(GetPrimitivePrms(pr), prms);
                    }
                    // An unprefixed argument becomes a string, so "3" alone looks for a
                    // constructor taking a string, not an int.
                    HNBStack.CurrentClsObj.Instance = Activator.CreateInstance(HNBStack.CurrentClsObj.Class, prms.ToArray());
                }
                HNBStack.LastStatus = "hdn://SUCCESS";
                return;
            }
            catch (Exception ex)
            {
                HNBStack.Exception = ex;
            }
            HNBStack.LastStatus = "hdn://FAILED";
            return;
        }
        public void SetField(string p1, string p2)
        {
            try
            {
                if (HNBStack.CurrentClsObj.Class == null)
                {
                    HNBStack.LastStatus = "hdn://NULL";
                    return;
                }
                // Type.GetField(string) finds public fields only, instance or static; an unknown
                // name gives null and the SetValue call below throws, which is reported as FAILED.
                var field = HNBStack.CurrentClsObj.Class.GetField(p1);
                List<object> prm = new List<object>();
                SetPrimitivePrms(GetPrimitivePrms(p2), prm);
                // For a static field the instance argument is ignored, so this works before
                // CreateInstance has run.
                field.SetValue(HNBStack.CurrentClsObj.Instance, prm.ToArray()[0]);
                HNBStack.LastStatus = "hdn://SUCCESS";
                return;
            }
            catch (Exception ex)
            {
                HNBStack.Exception = ex;
            }
            HNBStack.LastStatus = "hdn://FAILED";
            return;
        }
        public void GetField(string p1)
        {
            try
            {
                if (HNBStack.CurrentClsObj.Class == null)
                {
                    HNBStack.LastStatus = "hdn://NULL";
                    return;
                }
                var res = HNBStack.CurrentClsObj.Class.GetField(p1).GetValue(HNBStack.CurrentClsObj.Instance);
                // A null field value is reported as FAILED with no exception recorded and
                // LastObject kept from before; the list and dictionary getters instead store a
                // null result with SUCCESS.
                if (res != null)
                {
                    HNBStack.LastObject = res;
                    HNBStack.LastStatus = "hdn://SUCCESS";
                    return;
                }
            }
            catch (Exception ex)
            {
                HNBStack.Exception = ex;
            }
            HNBStack.LastStatus = "hdn://FAILED";
            return;
        }
        /// <summary>
        /// Builds a new array of the same element type from the field's array. The parsed value is placed before the
        /// element at index p3 and every old element is kept, so the result is one element longer.
        /// With p3 = 1 and {a, b, c}, it becomes {a, new, b, c}. If p3 is at or past the end,
        /// nothing is inserted.
        /// </summary>
        public void SetAField(string p1, string p2, Int32 p3)
        {
            try
            {
                if (HNBStack.CurrentClsObj.Class == null)
                {
                    HNBStack.LastStatus = "hdn://NULL";
                    return;
                }
                var field = HNBStack.CurrentClsObj.Class.GetField(p1);
                var newprm = new List<object>();
                SetPrimitivePrms(GetPrimitivePrms(p2), newprm);
                // A field whose value is not an array gives null here, and the foreach then
                // throws, so the command reports FAILED.
                var oldprms = field.GetValue(HNBStack.CurrentClsObj.Instance) as Array;
                var lstprms = new List<object>();
                Int32 count = 0;
                foreach (var op in oldprms)
                {
                    // count is compared before it is incremented, so the new value lands just
                    // before the element at zero-based index p3; a negative p3 never matches and
                    // nothing is inserted.
                    if (count++ == p3)
                    {
                        lstprms.Add(newprm[0]);
                    }
                    lstprms.Add(op);
                }
                // The new array keeps the old array's element type.
                var newprms = Array.CreateInstance(oldprms.GetType().GetElementType(), lstprms.Count);
                Array.Copy(lstprms.ToArray(), newprms, lstprms.Count);
                // The field gets a new array object, so any other reference to the old array still
                // sees the old contents.
                field.SetValue(HNBStack.CurrentClsObj.Instance, newprms);
                HNBStack.LastStatus = "hdn://SUCCESS";
                return;
            }
            catch (Exception ex)
            {
                HNBStack.Exception = ex;
            }
            HNBStack.LastStatus = "hdn://FAILED";
            return;
        }
        public void SetAField(string p1, params string[] p2)
        {
            HNBStack.LastStatus = "hdn://NOT_IMPLEMENTED";
            return;
        }
        public void GetAField(string p1, Int32 p2)
        {
            try
            {
                if (HNBStack.CurrentClsObj.Class == null)
                {
                    HNBStack.LastStatus = "hdn://NULL";
                    return;
                }
                // A field whose value is null or not an array gives null here and is reported as
                // FAILED without an exception.
                var array = HNBStack.CurrentClsObj.Class.GetField(p1).GetValue(HNBStack.CurrentClsObj.Instance) as Array;
                if (array == null)
                {
                    HNBStack.LastStatus = "hdn://FAILED";
                    return;
                }
                // No exception is thrown on this path, so the range check fills Exception itself,
                // with the index as its message. For a three-element array, p2 = 3 fails here and
                // p2 = 2 returns the last element.
                if (p2 < 0 || p2 >= array.Length)
                {
                    HNBStack.LastStatus = "hdn://FAILED";
                    HNBStack.Exception = new IndexOutOfRangeException($"{p2}");
                    return;
                }
                Int32 count = 0;
                // Enumerating rather than indexing means a multi-dimensional array is read in
                // row-major order as if it were flat.
                foreach (var f in array)
                {
                    if (count++ == p2)
                    {
                        HNBStack.LastObject = f;
                        break;
                    }
                }
                HNBStack.LastStatus = "hdn://SUCCESS";
                return;
            }
            catch (Exception ex)
            {
                HNBStack.Exception = ex;
            }
            HNBStack.LastStatus = "hdn://FAILED";
            return;
        }
        public void SetLField(string p1, params string[] p2)
        {
            HNBStack.LastStatus = "hdn://NOT_IMPLEMENTED";
        }
        public void AddLField(string p1, string p2)
        {
            try
            {
                if (HNBStack.CurrentClsObj.Class == null)
                {
                    HNBStack.LastStatus = "hdn://NULL";
                    return;
                }
                var field = HNBStack.CurrentClsObj.Class.GetField(p1);

                List<object> prm = new List<object>();
                SetPrimitivePrms(GetPrimitivePrms(p2), prm);

                // The list is changed in place, then written back to the field. The write-back
                // matters only when the getter returns a copy.
                var list = field.GetValue(HNBStack.CurrentClsObj.Instance) as System.Collections.IList;
                list.Add(prm[0]);
                field.SetValue(HNBStack.CurrentClsObj.Instance, list);
                HNBStack.LastStatus = "hdn://SUCCESS";
                return;

            }
            catch (Exception ex)
            {
                HNBStack.Exception = ex;
            }
            HNBStack.LastStatus = "hdn://FAILED";
            return;
        }
        public void DelLField(string p1, Int32 p2)
        {
            try
            {
                if (HNBStack.CurrentClsObj.Class == null)
                {
                    HNBStack.LastStatus = "hdn://NULL";
                    return;
                }
                var field = HNBStack.CurrentClsObj.Class.GetField(p1);
                var list = field.GetValue(HNBStack.CurrentClsObj.Instance) as System.Collections.IList;
                // p2 is a zero-based position, not a value to look for; outside 0 to Count - 1
                // RemoveAt throws and the command reports FAILED with the list unchanged.
                list.RemoveAt(p2);
                field.SetValue(HNBStack.CurrentClsObj.Instance, list);
                HNBStack.LastStatus = "hdn://SUCCESS";
                return;
            }
            catch (Exception ex)
            {
                HNBStack.Exception = ex;
            }
            HNBStack.LastStatus = "hdn://FAILED";
            return;
        }
        public void GetLField(string p1, Int32 p2)
        {
            try
            {
                if (HNBStack.CurrentClsObj.Class == null)
                {
                    HNBStack.LastStatus = "hdn://NULL";
                    return;
                }
                // Arrays implement IList, so this also reads array fields by index. An unknown
                // field, a value the as cast turns into null, or an index out of range throws and
                // becomes FAILED; a null element is stored as the result with SUCCESS.
                HNBStack.LastObject = (HNBStack.CurrentClsObj.Class.GetField(p1).GetValue(HNBStack.CurrentClsObj.Instance) as System.Collections.IList)[p2];
                HNBStack.LastStatus = "hdn://SUCCESS";
                return;
            }
            catch (Exception ex)
            {
                HNBStack.Exception = ex;
            }
            HNBStack.LastStatus = "hdn://FAILED";
            return;
        }
        public void SetDField(string p1, params string[] p2)
        {
            HNBStack.LastStatus = "hdn://NOT_IMPLEMENTED";
            return;
        }
        public void AddDField(string p1, string p2, string p3)
        {
            try
            {
                if (HNBStack.CurrentClsObj.Class == null)
                {
                    HNBStack.LastStatus = "hdn://NULL";
                    return;
                }
                var field = HNBStack.CurrentClsObj.Class.GetField(p1);

                List<object> prm = new List<object>();
                // The key is parsed first and the value second, so prm[0] is the key and prm[1]
                // the value; swapping these two calls would swap them.
                SetPrimitivePrms(GetPrimitivePrms(p2), prm);
                SetPrimitivePrms(GetPrimitivePrms(p3), prm);

                var dict = field.GetValue(HNBStack.CurrentClsObj.Instance) as System.Collections.IDictionary;
                dict.Add(prm[0], prm[1]);
                field.SetValue(HNBStack.CurrentClsObj.Instance, dict);
                HNBStack.LastStatus = "hdn://SUCCESS";
                return;

            }
            catch (Exception ex)
            {
                HNBStack.Exception = ex;
            }
            HNBStack.LastStatus = "hdn://FAILED";
            return;
        }
        public void DelDField(string p1, string p2)
        {
            try
            {
                if (HNBStack.CurrentClsObj.Class == null)
                {
                    HNBStack.LastStatus = "hdn://NULL";
                    return;
                }
                var field = HNBStack.CurrentClsObj.Class.GetField(p1);

                List<object> prm = new List<object>();
                SetPrimitivePrms(GetPrimitivePrms(p2), prm);

                var dict = field.GetValue(HNBStack.CurrentClsObj.Instance) as System.Collections.IDictionary;
                // Removing a key that is not present does nothing, and the command still reports
                // success.
                dict.Remove(prm[0]);
                field.SetValue(HNBStack.CurrentClsObj.Instance, dict);
                HNBStack.LastStatus = "hdn://SUCCESS";
                return;
            }
            catch (Exception ex)
            {
                HNBStack.Exception = ex;
            }
            HNBStack.LastStatus = "hdn://FAILED";
            return;
        }
        public void GetDField(string p1, string p2)
        {
            try
            {
                if (HNBStack.CurrentClsObj.Class == null)
                {
                    HNBStack.LastStatus = "hdn://NULL";
                    return;
                }
                var field = HNBStack.CurrentClsObj.Class.GetField(p1);

                List<object> prm = new List<object>();
                // As with DelDField, the key must carry the prefix of the dictionary's key type to
                // find an entry.
                SetPrimitivePrms(GetPrimitivePrms(p2), prm);

                // A missing key gives null from the non-generic IDictionary indexer of Hashtable,
                // but Dictionary<,> throws KeyNotFoundException instead.
                HNBStack.LastObject = (field.GetValue(HNBStack.CurrentClsObj.Instance) as System.Collections.IDictionary)[prm[0]];
                HNBStack.LastStatus = "hdn://SUCCESS";
                return;
            }
            catch (Exception ex)
            {
                HNBStack.Exception = ex;
            }
            HNBStack.LastStatus = "hdn://FAILED";
            return;
        }
        public void SetProperty(string p1, string p2)
        {
            try
            {
                if (HNBStack.CurrentClsObj.Class == null)
                {
                    HNBStack.LastStatus = "hdn://NULL";
                    return;
                }
                // Type.GetProperty(string) finds public properties only; an unknown name gives
                // null, and a property without a setter throws on SetValue, both reported as
                // FAILED.
                var prop = HNBStack.CurrentClsObj.Class.GetProperty(p1);
                List<object> prm = new List<object>();
                SetPrimitivePrms(GetPrimitivePrms(p2), prm);
                prop.SetValue(HNBStack.CurrentClsObj.Instance, prm.ToArray()[0]);
                HNBStack.LastStatus = "hdn://SUCCESS";
                return;
            }
            catch (Exception ex)
            {
                HNBStack.Exception = ex;
            }
            HNBStack.LastStatus = "hdn://FAILED";
            return;
        }
        public void GetProperty(string p1)
        {
            try
            {
                if (HNBStack.CurrentClsObj.Class == null)
                {
                    HNBStack.LastStatus = "hdn://NULL";
                    return;
                }
                var res = HNBStack.CurrentClsObj.Class.GetProperty(p1).GetValue(HNBStack.CurrentClsObj.Instance);
                // Same null rule as GetField: a null property value is FAILED with no exception
                // and LastObject unchanged.
                if (res != null)
                {
                    HNBStack.LastObject = res;
                    HNBStack.LastStatus = "hdn://SUCCESS";
                    return;
                }
            }
            catch (Exception ex)
            {
                HNBStack.Exception = ex;
            }
            HNBStack.LastStatus = "hdn://FAILED";
            return;
        }
        /// <summary>
        /// Same insert-before-index behaviour as SetAField. With p3 = 0 and {a, b}, the result is
        /// {new, a, b}.
        /// </summary>
        public void SetAProperty(string p1, string p2, Int32 p3)
        {
            try
            {
                if (HNBStack.CurrentClsObj.Class == null)
                {
                    HNBStack.LastStatus = "hdn://NULL";
                    return;
                }
                var prop = HNBStack.CurrentClsObj.Class.GetProperty(p1);
                var newprm = new List<object>();
                SetPrimitivePrms(GetPrimitivePrms(p2), newprm);
                // The property needs both a getter and a setter: its array is read, rebuilt with
                // the new value inserted, then written back through the setter as a new array.
                var oldprms = prop.GetValue(HNBStack.CurrentClsObj.Instance) as Array;
                var lstprms = new List<object>();
                Int32 count = 0;
                foreach (var op in oldprms)
                {
                    if (count++ == p3)
                    {
                        lstprms.Add(newprm[0]);
                    }
                    lstprms.Add(op);
                }
                var newprms = Array.CreateInstance(oldprms.GetType().GetElementType(), lstprms.Count);
                Array.Copy(lstprms.ToArray(), newprms, lstprms.Count);
                prop.SetValue(HNBStack.CurrentClsObj.Instance, newprms);
                HNBStack.LastStatus = "hdn://SUCCESS";
                return;
            }
            catch (Exception ex)
            {
                HNBStack.Exception = ex;
            }
            HNBStack.LastStatus = "hdn://FAILED";
            return;
        }
        public void SetAProperty(string p1, params string[] p2)
        {
            HNBStack.LastStatus = "hdn://NOT_IMPLEMENTED";
            return;
        }
        /// <summary>
        /// Same as GetAField, reading from a property instead of a field.
        /// </summary>
        public void GetAProperty(string p1, Int32 p2)
        {
            try
            {
                if (HNBStack.CurrentClsObj.Class == null)
                {
                    HNBStack.LastStatus = "hdn://NULL";
                    return;
                }
                // A property value that is null or not an array gives null here and is reported as
                // FAILED without an exception.
                var array = HNBStack.CurrentClsObj.Class.GetProperty(p1).GetValue(HNBStack.CurrentClsObj.Instance) as Array;
                if (array == null)
                {
                    HNBStack.LastStatus = "hdn://FAILED";
                    return;
                }
                if (p2 < 0 || p2 >= array.Length)
                {
                    HNBStack.LastStatus = "hdn://FAILED";
                    HNBStack.Exception = new IndexOutOfRangeException($"{p2}");
                    return;
                }
                Int32 count = 0;
                foreach (var f in array)
                {
                    if (count++ == p2)
                    {
                        HNBStack.LastObject = f;
                        break;
                    }
                }
                HNBStack.LastStatus = "hdn://SUCCESS";
                return;
            }
            catch (Exception ex)
            {
                HNBStack.Exception = ex;
            }
            HNBStack.LastStatus = "hdn://FAILED";
            return;
        }
        public void SetLProperty(string p1, params string[] p2)
        {
            HNBStack.LastStatus = "hdn://NOT_IMPLEMENTED";
        }
        public void AddLProperty(string p1, string p2)
        {
            try
            {
                if (HNBStack.CurrentClsObj.Class == null)
                {
                    HNBStack.LastStatus = "hdn://NULL";
                    return;
                }
                var prop = HNBStack.CurrentClsObj.Class.GetProperty(p1);

                List<object> prm = new List<object>();
                SetPrimitivePrms(GetPrimitivePrms(p2), prm);

                var list = prop.GetValue(HNBStack.CurrentClsObj.Instance) as System.Collections.IList;
                list.Add(prm[0]);
                // For a property without a setter, SetValue throws after Add has already changed
                // the list, so the item stays added while the command reports FAILED.
                prop.SetValue(HNBStack.CurrentClsObj.Instance, list);
                HNBStack.LastStatus = "hdn://SUCCESS";
                return;

            }
            catch (Exception ex)
            {
                HNBStack.Exception = ex;
            }
            HNBStack.LastStatus = "hdn://FAILED";
            return;
        }
        public void GetLProperty(string p1, Int32 p2)
        {
            try
            {
                if (HNBStack.CurrentClsObj.Class == null)
                {
                    HNBStack.LastStatus = "hdn://NULL";
                    return;
                }
                // Same rules as GetLField: arrays work through IList, a null element is SUCCESS,
                // and any lookup or index failure is FAILED.
                HNBStack.LastObject = (HNBStack.CurrentClsObj.Class.GetProperty(p1).GetValue(HNBStack.CurrentClsObj.Instance) as System.Collections.IList)[p2];
                HNBStack.LastStatus = "hdn://SUCCESS";
                return;
            }
            catch (Exception ex)
            {
                HNBStack.Exception = ex;
            }
            HNBStack.LastStatus = "hdn://FAILED";
            return;
        }
        public void DelLProperty(string p1, Int32 p2)
        {
            try
            {
                if (HNBStack.CurrentClsObj.Class == null)
                {
                    HNBStack.LastStatus = "hdn://NULL";
                    return;
                }
                var prop = HNBStack.CurrentClsObj.Class.GetProperty(p1);
                var list = prop.GetValue(HNBStack.CurrentClsObj.Instance) as System.Collections.IList;
                // p2 is a zero-based position; the removal happens before the write-back, so the
                // same setter rule as AddLProperty applies.
                list.RemoveAt(p2);
                prop.SetValue(HNBStack.CurrentClsObj.Instance, list);
                HNBStack.LastStatus = "hdn://SUCCESS";
                return;
            }
            catch (Exception ex)
            {
                HNBStack.Exception = ex;
            }
            HNBStack.LastStatus = "hdn://FAILED";
            return;
        }
        public void SetDProperty(string p1, params string[] p2)
        {
            HNBStack.LastStatus = "hdn://NOT_IMPLEMENTED";
            return;
        }
        public void AddDProperty(string p1, string p2, string p3)
        {
            try
            {
                if (HNBStack.CurrentClsObj.Class == null)
                {
                    HNBStack.LastStatus = "hdn://NULL";
                    return;
                }
                var prop = HNBStack.CurrentClsObj.Class.GetProperty(p1);

                List<object> prm = new List<object>();
                SetPrimitivePrms(GetPrimitivePrms(p2), prm);
                // Key from p2, then value from p3, in that order, as in AddDField.
                SetPrimitivePrms(GetPrimitivePrms(p3), prm);

                var dict = prop.GetValue(HNBStack.CurrentClsObj.Instance) as System.Collections.IDictionary;
                dict.Add(prm[0], prm[1]);
                prop.SetValue(HNBStack.CurrentClsObj.Instance, dict);
                HNBStack.LastStatus = "hdn://SUCCESS";
                return;

            }
            catch (Exception ex)
            {
                HNBStack.Exception = ex;
            }
            HNBStack.LastStatus = "hdn://FAILED";
            return;

        }
        public void GetDProperty(string p1, string p2)
        {
            try
            {
                if (HNBStack.CurrentClsObj.Class == null)
                {
                    HNBStack.LastStatus = "hdn://NULL";
                    return;
                }
                var prop = HNBStack.CurrentClsObj.Class.GetProperty(p1);

                List<object> prm = new List<object>();
                SetPrimitivePrms(GetPrimitivePrms(p2), prm);

                // The key must carry the prefix of the dictionary's key type, as in GetDField.
                HNBStack.LastObject = (prop.GetValue(HNBStack.CurrentClsObj.Instance) as System.Collections.IDictionary)[prm[0]];
                HNBStack.LastStatus = "hdn://SUCCESS";
                return;
            }
            catch (Exception ex)
            {
                HNBStack.Exception = ex;
            }
            HNBStack.LastStatus = "hdn://FAILED";
            return;
        }
        public void DelDProperty(string p1, string p2)
        {
            try
            {
                if (HNBStack.CurrentClsObj.Class == null)
                {
                    HNBStack.LastStatus = "hdn://NULL";
                    return;
                }
                var prop = HNBStack.CurrentClsObj.Class.GetProperty(p1);

                List<object> prm = new List<object>();
                SetPrimitivePrms(GetPrimitivePrms(p2), prm);

                var dict = prop.GetValue(HNBStack.CurrentClsObj.Instance) as System.Collections.IDictionary;
                // A key absent from the dictionary is ignored and SUCCESS is still reported, as in
                // DelDField.
                dict.Remove(prm[0]);
                prop.SetValue(HNBStack.CurrentClsObj.Instance, dict);
                HNBStack.LastStatus = "hdn://SUCCESS";
                return;
            }
            catch (Exception ex)
            {
                HNBStack.Exception = ex;
            }
            HNBStack.LastStatus = "hdn://FAILED";
            return;
        }
        /// <summary>
        /// Only one assembly is remembered per current object, and a later load replaces it.
        /// Assembly.LoadFrom can take relative paths, which are resolved against the process's
        /// current directory.
        /// </summary>
        public void LoadAssembly(string p1)
        {
            try
            {
                // On failure the previous Assembly stays in place, so CreateClassObject keeps
                // looking types up in it.
                HNBStack.CurrentClsObj.Assembly = Assembly.LoadFrom(p1);
                HNBStack.LastStatus = "hdn://SUCCESS";
                return;
            }
            catch (Exception ex)
            {
                HNBStack.Exception = ex;
            }
            HNBStack.LastStatus = "hdn://FAILED";
            return;
        }
        /// <summary>
        /// Only the reference is dropped. An assembly loaded into the AppDomain stays loaded for
        /// the life of the domain.
        /// </summary>
        public void UnloadAssembly()
        {
            // After this, CreateClassObject goes back to resolving names through Type.GetType.
            // With no current object, the NullReferenceException reaches the caller instead of
            // becoming a FAILED status.
            HNBStack.CurrentClsObj.Assembly = null;
            HNBStack.LastStatus = "hdn://SUCCESS";
            return;
        }
        /// <summary>
        /// Finds the public method whose parameter types exactly match the argument types, in
        /// order, and invokes it on the current instance. When Instance is null, only a static
        /// method can be called.
        /// </summary>
        public void InvokeMethod(string p1, params string[] p2)
        {
            try
            {
                if (HNBStack.CurrentClsObj.Class == null)
                {
                    HNBStack.LastStatus = "hdn://NULL";
                    return;
                }
                if (p2.Length == 0)
                {
                    // The empty Type array selects the parameterless overload. Without it,
                    // GetMethod(string) would throw when the name is overloaded.
                    var info = HNBStack.CurrentClsObj.Class.GetMethod(p1, new Type[0]);
                    // Passing the current Instance lets the same call reach instance or static
                    // methods; a missing method gives null info, the Invoke call then throws, and
                    // FAILED is reported.
                    var res = info.Invoke(HNBStack.CurrentClsObj.Instance, null);
                    // Invoke returns null for a void method as well as for a method that returns
                    // null; both fall through to the NULL status with LastObject left as it was.
                    if (res != null)
                    {
                        HNBStack.LastObject = res;
                        HNBStack.LastStatus = "hdn://SUCCESS";
                        return;
                    }
                }
                else
                {
                    var types = new List<Type>();
                    var v_prms = new List<object>();
                    foreach (var pr in p2)
                    {
                        var d_prm = GetPrimitivePrms(pr);
                        types.Add(d_prm.Item1);
                        SetPrimitivePrms(d_prm, v_prms);
                    }
                    var info = HNBStack.CurrentClsObj.Class.GetMethod(p1, types.ToArray());
                    // An exception thrown by the called method arrives wrapped in
                    // TargetInvocationException, and that wrapper is what Exception holds.
                    var res = info.Invoke(HNBStack.CurrentClsObj.Instance, v_prms.ToArray());
                    if (res != null)
                    {
                        HNBStack.LastObject = res;
                        HNBStack.LastStatus = "hdn://SUCCESS";
                        return;
                    }
                }
                // NULL here means the call ran but gave no value; it is not a failure and
                // Exception is not touched.
                HNBStack.LastStatus = "hdn://NULL";
                return;
            }
            catch (Exception ex)
            {
                HNBStack.Exception = ex;
            }
            HNBStack.LastStatus = "hdn://FAILED";
            return;
        }
        public void InvokeMethodOnThread(string p1, params string[] p2)
        {
            HNBStack.LastStatus = "hdn://NOT_IMPLEMENTED";
        }
        #endregion
        #region HNBridge Internal
        private Tuple<Type, string> GetPrimitivePrms(string prm)
        {
            if (prm.StartsWith("byte://") || prm.StartsWith("Byte://"))
            {
                return Tuple.Create(typeof(byte), prm.Substring(7));
            }
            else if (prm.StartsWith("sbyte://") || prm.StartsWith("SByte://"))
            {
                return Tuple.Create(typeof(sbyte), prm.Substring(8));
            }
            else if (prm.StartsWith("int://") || prm.StartsWith("Int32://"))
            {
                return Tuple.Create(typeof(Int32), prm.StartsWith("int://") ? prm.Substring(6) : prm.Substring(8));
            }
            else if (prm.StartsWith("uint://") || prm.StartsWith("UInt32://"))
            {
                return Tuple.Create(typeof(UInt32), prm.StartsWith("uint://") ? prm.Substring(7) : prm.Substring(9));
            }
            else if (prm.StartsWith("short://") || prm.StartsWith("Int16://"))
            {
                // Both spellings here are 8 characters long, so one Substring covers either; the
                // same holds wherever only one cut length is used.
                return Tuple.Create(typeof(Int16), prm.Substring(8));
            }
            else if (prm.StartsWith("ushort://") || prm.StartsWith("UInt16://"))
            {
                return Tuple.Create(typeof(UInt16), prm.Substring(9));
            }
            else if (prm.StartsWith("long://") || prm.StartsWith("Int64://"))
            {
                return Tuple.Create(typeof(Int64), prm.StartsWith("long://") ? prm.Substring(7) : prm.Substring(8));
            }
            else if (prm.StartsWith("float://") || prm.StartsWith("Single://"))
            {
                return Tuple.Create(typeof(float), prm.StartsWith("float://") ? prm.Substring(8) : prm.Substring(9));
            }
            else if (prm.StartsWith("double://") || prm.StartsWith("Double://"))
            {
                return Tuple.Create(typeof(double), prm.Substring(9));
            }
            else if (prm.StartsWith("char://") || prm.StartsWith("Char://"))
            {
                return Tuple.Create(typeof(char), prm.Substring(7));
            }
            else if (prm.StartsWith("bool://") || prm.StartsWith("Boolean://"))
            {
                return Tuple.Create(typeof(bool), prm.StartsWith("bool://") ? prm.Substring(7) : prm.Substring(10));
            }
            else if (prm.StartsWith("string://") || prm.StartsWith("String://"))
            {
                return Tuple.Create(typeof(string), prm.Substring(9));
            }
            else if (prm.StartsWith("decimal://") || prm.StartsWith("Decimal://"))
            {
                return Tuple.Create(typeof(decimal), prm.Substring(10));
            }
            else if (prm.StartsWith("class://"))
            {
                ClassObject cobj;
                if (!HNBStack.ClassObjects.TryGetValue(prm.Substring(8), out cobj))
                {
                    return Tuple.Create(typeof(string), prm);
                }
                else
                {
                    // The stored object's Class becomes the argument type, which lets InvokeMethod
                    // pick an overload that takes that class.
                    return Tuple.Create(cobj.Class, prm);
                }
            }
            else
            {
                return Tuple.Create(typeof(string), prm);
            }
        }
        /// <summary>
        /// Turns the Type and text from GetPrimitivePrms into a value and appends it to prms, so
        /// the list's order follows the order of calls.
        /// </summary>
        private void SetPrimitivePrms(Tuple<Type, string> tuple, List<object> prms)
        {
            // The match is on Type.Name only, without the namespace. Any type not listed below
            // goes to the stored-object branch.
            string name = tuple.Item1.Name;
            if (string.Compare(name, "Byte") == 0)
            {
                // The Parse calls use the current culture, so decimal separators in float, double
                // and decimal text follow the host's settings.
                prms.Add(byte.Parse(tuple.Item2));
            }
            else if (string.Compare(name, "SByte") == 0)
            {
                prms.Add(sbyte.Parse(tuple.Item2));
            }
            else if (string.Compare(name, "Int32") == 0)
            {
                prms.Add(Int32.Parse(tuple.Item2));
            }
            else if (string.Compare(name, "UInt32") == 0)
            {
                prms.Add(UInt32.Parse(tuple.Item2));
            }
            else if (string.Compare(name, "Int16") == 0)
            {
                prms.Add(Int16.Parse(tuple.Item2));
            }
            else if (string.Compare(name, "UInt16") == 0)
            {
                prms.Add(UInt16.Parse(tuple.Item2));
            }
            else if (string.Compare(name, "Int64") == 0)
            {
                prms.Add(Int64.Parse(tuple.Item2));
            }
            else if (string.Compare(name, "UInt64") == 0)
            {
                prms.Add(UInt64.Parse(tuple.Item2));
            }
            else if (string.Compare(name, "Single") == 0)
            {
                prms.Add(float.Parse(tuple.Item2));
            }
            else if (string.Compare(name, "Double") == 0)
            {
                prms.Add(double.Parse(tuple.Item2));
            }
            else if (string.Compare(name, "Char") == 0)
            {
                prms.Add(char.Parse(tuple.Item2));
            }
            else if (string.Compare(name, "Boolean") == 0)
            {
                prms.Add(bool.Parse(tuple.Item2));
            }
            else if (string.Compare(name, "String") == 0)
            {
                prms.Add(tuple.Item2);
            }
            else if (string.Compare(name, "Decimal") == 0)
            {
                prms.Add(Decimal.Parse(tuple.Item2));
            }
            else
            {
                ClassObject cobj;
                // When the name is not found, nothing is appended, so prms ends up one element
                // shorter than the argument list.
                if (HNBStack.ClassObjects.TryGetValue(tuple.Item2.Substring(8), out cobj))
                {
                    prms.Add(cobj.Instance);
                }
            }
        }
        #endregion
    }
}
