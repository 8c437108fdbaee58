using System;
using System.IO;
using Xunit;

// HNBStack is static: every test drives the same bridge state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HNBridge
{
    public class BridgeTests
    {
        /// <summary>
        /// Sample.dll is expected beside the test assembly in the base directory.
        /// </summary>
        private static readonly string Dir = AppDomain.CurrentDomain.BaseDirectory;
        private static readonly string SamplePath = Path.Combine(Dir, "Sample.dll");
        private readonly HspDotNetBridge bridge = new HspDotNetBridge();

        public BridgeTests()
        {
            // Setting this to null makes the CurrentClsObj getter create a fresh empty
            // ClassObject, so no class or instance from an earlier test carries over.
            HNBStack.CurrentClsObj = null;
            HNBStack.LastStatus = null;
            HNBStack.LastObject = null;
            HNBStack.Exception = null;
        }

        /// <summary>
        /// Loads Sample.dll into the current object and selects a class from it.
        /// </summary>
        private void Select(string name)
        {
            // The assembly is loaded before the class is chosen, because an empty assembly name in
            // CreateClassObject lets the class be found in the loaded assembly.
            bridge.LoadAssembly(SamplePath);
            bridge.CreateClassObject("", name, "", "");
        }

        private void AssertResult(string expected)
        {
            // A result only counts when the status is also SUCCESS, so a stale return value from
            // an earlier call cannot pass.
            Assert.Equal("hdn://SUCCESS", bridge.GetHDNStatus());
            Assert.Equal(expected, bridge.GetLastReturnValue());
        }

        [Fact]
        public void StatusAndResults()
        {
            // Before any command has run, all three getters report NULL rather than an empty
            // string.
            Assert.Equal("hdn://NULL", bridge.GetHDNStatus());
            Assert.Equal("hdn://NULL", bridge.GetLastReturnValue());
            Assert.Equal("hdn://NULL", bridge.GetLastException());
            Select("Sample.Sample011");
            bridge.InvokeMethod("GetPI");
            // The expected text uses the current culture's number formatting.
            AssertResult(Math.PI.ToString());
        }

        [Fact]
        public void AssemblyLoading()
        {
            // Setting the current directory lets the relative path "Sample.dll" resolve.
            Directory.SetCurrentDirectory(Dir);
            bridge.LoadAssembly("Sample.dll");
            Assert.Equal("hdn://SUCCESS", bridge.GetHDNStatus());
            bridge.UnloadAssembly();
            bridge.CreateClassObject("", "Sample.Sample011", "", "");
            bridge.InvokeMethod("GetPI");
            // Once the assembly is unloaded, the Sample class cannot be found, and the call ends
            // in NULL rather than FAILED.
            Assert.Equal("hdn://NULL", bridge.GetHDNStatus());

            bridge.LoadAssembly(Path.Combine(Dir, "Missing.dll"));
            Assert.Equal("hdn://FAILED", bridge.GetHDNStatus());
            Assert.Contains("FileNotFoundException", bridge.GetLastException());
        }

        [Fact]
        public void ClassSelection()
        {
            // Framework types resolve even with an empty assembly name and nothing loaded.
            bridge.CreateClassObject("", "System.Text.StringBuilder", "", "");
            bridge.CreateInstance("string://ab");
            bridge.InvokeMethod("ToString");
            AssertResult("ab");

            // Naming the assembly, version and public key token selects the assembly by its full
            // identity.
            bridge.CreateClassObject("mscorlib", "System.Text.StringBuilder", "4.0.0.0", "b77a5c561934e089");
            bridge.CreateInstance("string://cd");
            bridge.InvokeMethod("ToString");
            AssertResult("cd");

            Select("Sample.Sample009B");
            bridge.CreateInstance();
            bridge.InvokeMethod("GetText");
            AssertResult("これはSample009Bクラスです。");

            // GetPI is called without CreateInstance, so it works on the class alone.
            bridge.CreateClassObject("Sample", "Sample.Sample011", "1.0.0.0", "null");
            bridge.InvokeMethod("GetPI");
            AssertResult(Math.PI.ToString());

            bridge.CreateClassObject("", "Sample.Missing", "", "");
            Assert.Equal("hdn://FAILED", bridge.GetHDNStatus());
        }

        [Fact]
        public void InstanceCreation()
        {
            Select("Sample.Sample008");
            // The prefixes set each argument's type, and their order matches the constructor's
            // parameters: double, int, float, string.
            bridge.CreateInstance("double://1.5", "int://42", "float://2.25", "string://hello");
            bridge.InvokeMethod("GetText");
            AssertResult("double:1.5, int:42, float:2.25, string:hello");

            Select("Sample.SampleEx");
            // Quotes, a backslash and a newline pass through unchanged. TakeDown then stores the
            // object under "ex" and leaves a new empty current object.
            bridge.CreateInstance("string://say \"hi\" C:\\x\n");
            bridge.TakeDown("ex");
            Select("Sample.Sample010");
            bridge.CreateInstance("class://ex");
            bridge.InvokeMethod("GetPlainText");
            AssertResult("say \"hi\" C:\\x\n");
            bridge.InvokeMethod("GetJsonText");
            AssertResult("{\"text\" : \"say \\\"hi\\\" C:\\\\x\\u000a\"}");
        }

        [Fact]
        public void Fields()
        {
            Select("Sample.Sample003");
            bridge.CreateInstance("string://first");
            // Setting a field overwrites the value the constructor gave it.
            bridge.SetField("message", "string://second");
            bridge.GetField("message");
            AssertResult("second");
            bridge.SetField("text", "string://shared");
            bridge.GetField("text");
            AssertResult("shared");
        }

        [Fact]
        public void Properties()
        {
            Select("Sample.Sample005");
            bridge.CreateInstance("string://first");
            bridge.SetProperty("Message", "string://second");
            bridge.GetProperty("Message");
            AssertResult("second");
            bridge.SetProperty("Text", "string://shared");
            bridge.GetProperty("Text");
            AssertResult("shared");
        }

        [Fact]
        public void ArrayMembers()
        {
            Select("Sample.Sample006");
            bridge.CreateInstance();
            // The index picks one element of the array property. Writing index 1 leaves index 2 as
            // it was, so reading index 2 still gives "Feb.".
            bridge.SetAProperty("Month", "string://Xxx", 1);
            Assert.Equal("hdn://SUCCESS", bridge.GetHDNStatus());
            bridge.GetAProperty("Month", 1);
            AssertResult("Xxx");
            bridge.GetAProperty("Month", 2);
            AssertResult("Feb.");
            bridge.GetAProperty("Month", 12);
            AssertResult("Dec.");
        }

        [Fact]
        public void ListMembers()
        {
            Select("Sample.Sample012");
            bridge.CreateInstance();
            bridge.AddLField("ProgrammingLanguages", "string://F#");
            // The list appears to start with four items, so the appended "F#" is read back at
            // index 4. Deleting index 0 shifts the rest down, which puts "C#" at index 0.
            bridge.GetLField("ProgrammingLanguages", 4);
            AssertResult("F#");
            bridge.DelLField("ProgrammingLanguages", 0);
            bridge.GetLField("ProgrammingLanguages", 0);
            AssertResult("C#");
        }

        [Fact]
        public void DictionaryMembers()
        {
            Select("Sample.Sample013");
            bridge.CreateInstance();
            bridge.AddDField("Numbers", "string://よん", "string://四");
            // Keys and values are typed text, like the other arguments.
            bridge.GetDField("Numbers", "string://よん");
            AssertResult("四");
            bridge.DelDField("Numbers", "string://いち");
            bridge.GetDField("Numbers", "string://いち");
            // Reading a deleted key leaves the return value at NULL.
            Assert.Equal("hdn://NULL", bridge.GetLastReturnValue());
        }

        [Fact]
        public void MethodCalls()
        {
            Select("Sample.Sample009A");
            bridge.CreateInstance();
            bridge.InvokeMethod("GetText");
            AssertResult("これはSample009Aクラスです。");

            // Choosing a new class replaces the current one. GetPI needs no instance.
            bridge.CreateClassObject("", "Sample.Sample011", "", "");
            bridge.InvokeMethod("GetPI");
            AssertResult(Math.PI.ToString());

            bridge.UnloadAssembly();
            bridge.CreateClassObject("", "System.Math", "", "");
            // Both arguments are ints, so Max(int, int) is called and returns 7.
            bridge.InvokeMethod("Max", "int://7", "int://3");
            AssertResult("7");
        }

        [Fact]
        public void ObjectStore()
        {
            Select("Sample.Sample009A");
            bridge.CreateInstance();
            bridge.TakeDown("a");
            Select("Sample.Sample009B");
            bridge.CreateInstance();
            bridge.TakeDown("b");

            bridge.TakeUp("a");
            bridge.InvokeMethod("GetText");
            AssertResult("これはSample009Aクラスです。");
            bridge.TakeUp("b");
            bridge.InvokeMethod("GetText");
            AssertResult("これはSample009Bクラスです。");

            // Remove deletes the stored name, so a later TakeUp of it fails.
            bridge.Remove("a");
            bridge.TakeUp("a");
            Assert.Equal("hdn://FAILED", bridge.GetHDNStatus());
        }

        [Fact]
        public void Casting()
        {
            Select("Sample.Sample003");
            bridge.CreateInstance("string://77");
            bridge.GetField("message");
            // CastTo converts the last returned value, the string "77", to Int64.
            bridge.CastTo("", "System.Int64", "", "", "");
            Assert.Equal("hdn://SUCCESS", bridge.GetHDNStatus());
            bridge.GetField("message");
            // This form names the type's assembly in full and also passes the path of the core
            // library's file.
            bridge.CastTo("mscorlib", "System.Int64", "4.0.0.0", "b77a5c561934e089", typeof(object).Assembly.Location);
            Assert.Equal("hdn://SUCCESS", bridge.GetHDNStatus());
            // ToInstance makes the converted value the current instance. The test expects that
            // instance to remain after the class is reselected, so ToString("X") formats 77 as
            // hex: 4*16+13, giving "4D".
            bridge.ToInstance();
            bridge.UnloadAssembly();
            bridge.CreateClassObject("", "System.Int64", "", "");
            bridge.InvokeMethod("ToString", "string://X");
            AssertResult("4D");
        }

        [Fact]
        public void ErrorPaths()
        {
            // Taking up a name that was never stored fails.
            bridge.TakeUp("unknown");
            Assert.Equal("hdn://FAILED", bridge.GetHDNStatus());

            // With no class selected, CreateInstance reports NULL, not FAILED.
            bridge.CreateInstance();
            Assert.Equal("hdn://NULL", bridge.GetHDNStatus());

            Select("Sample.Sample006");
            bridge.CreateInstance();
            bridge.GetAProperty("Month", 12);
            Assert.Equal("hdn://FAILED", bridge.GetHDNStatus());
            Assert.Contains("IndexOutOfRangeException", bridge.GetLastException());

            bridge.CreateClassObject("", "Sample.Sample007", "", "");
            bridge.CreateInstance();
            // An exception thrown inside the called method sets FAILED, and its type name appears
            // in the exception text.
            bridge.InvokeMethod("ExceptionTest");
            Assert.Equal("hdn://FAILED", bridge.GetHDNStatus());
            Assert.Contains("NotImplementedException", bridge.GetLastException());

            bridge.UnloadAssembly();
            bridge.CreateClassObject("", "System.Collections.ArrayList", "", "");
            bridge.CreateInstance();
            // Clear returns nothing, so the status is NULL even though the call ran.
            bridge.InvokeMethod("Clear");
            Assert.Equal("hdn://NULL", bridge.GetHDNStatus());
        }
    }
}
