// The test tool's part, short: "login" stands in for the FIS login client and writes Param.tmp
// beside this program; any other first argument names a public method of TPUB_TEST_FUNC_DLL.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PUB_TEST_FUNC_DLL;

class Program
{
    /// <summary>
    /// With no arguments, Main prints usage and exits with 2. Otherwise the first argument picks
    /// the action and the remaining arguments are the input values, taken in order. Exit code 2
    /// means no method matched; 0 means the call returned.
    /// </summary>
    static int Main(string[] aArgs)
    {
        if (aArgs.Length == 0)
        {
            Console.WriteLine("usage: Example login Server=<folder> ProductDB=.. ProductID=.. WS=.. Implement=.. PdLine=.. Area=.. LastLogin=..");
            Console.WriteLine("       Example <method> [in-arguments...]");
            return 2;
        }
        if (aArgs[0] == "login")
            return Login(aArgs.Skip(1).ToArray());

        TPUB_TEST_FUNC_DLL vDll = new TPUB_TEST_FUNC_DLL();
        string[] vIn = aArgs.Skip(1).ToArray();
        // The method is found by name and by how many non-out parameters it has, with ref
        // parameters counted as inputs. If several overloads have the same count, the first one
        // reflection lists is used.
        MethodInfo vMethod = typeof(TPUB_TEST_FUNC_DLL).GetMethods()
            .FirstOrDefault(m => m.Name == aArgs[0] && m.GetParameters().Count(p => !p.IsOut) == vIn.Length);
        if (vMethod == null)
        {
            Console.WriteLine("no public method " + aArgs[0] + " with " + vIn.Length + " in-arguments");
            return 2;
        }
        ParameterInfo[] vParams = vMethod.GetParameters();
        object[] vValues = new object[vParams.Length];
        // k moves through vIn only for non-out parameters, so the inputs fill those slots in
        // declaration order. Out slots are left null.
        for (int i = 0, k = 0; i < vParams.Length; i++)
        {
            // A ref or out type such as int& is unwrapped to int, because Convert.ChangeType needs
            // the plain type.
            Type vType = vParams[i].ParameterType.IsByRef ? vParams[i].ParameterType.GetElementType() : vParams[i].ParameterType;
            // Text is converted with the invariant culture, so "1.5" reads as one and a half on
            // any locale. Text that cannot be converted throws out of Main.
            if (!vParams[i].IsOut)
                vValues[i] = Convert.ChangeType(vIn[k++], vType, CultureInfo.InvariantCulture);
        }
        // Invoke writes ref and out results back into vValues, and the loop below prints them from
        // there.
        object vReturn = vMethod.Invoke(vDll, vValues);
        if (vMethod.ReturnType != typeof(void))
            Console.WriteLine("return=" + vReturn);
        for (int i = 0; i < vParams.Length; i++)
        {
            if (vParams[i].ParameterType.IsByRef)
                Console.WriteLine(vParams[i].Name + "=" + vValues[i]);
        }
        return 0;
    }

    // Writes Param.tmp as the login client does, with the current time as LastLoginDate.
    static int Login(string[] aSettings)
    {
        string[] vLogin = { "Server", "Webmaster", "LastLogin" };
        string[] vDatabase = { "ProductDB", "ProductID", "WS", "Implement", "PdLine", "Area" };
        // Each setting is split at its first '=' only. A setting with no '=' gets an empty value,
        // and a repeated key makes ToDictionary throw.
        var vGiven = aSettings.Select(s => s.Split(new[] { '=' }, 2)).ToDictionary(p => p[0], p => p.Length > 1 ? p[1] : "");
        Func<string, string> vValue = k => vGiven.ContainsKey(k) ? vGiven[k] : "";
        string vText = "[Public]\r\nFIS_PASS_DLL=" + vValue("FIS_PASS_DLL") + "\r\n[Login]\r\n"
            + string.Concat(vLogin.Select(k => k + "=" + vValue(k) + "\r\n"))
            + "LastLoginDate=" + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + "\r\n[Database]\r\n"
            + string.Concat(vDatabase.Select(k => k + "=" + vValue(k) + "\r\n"));
        // Application.StartupPath is the executable's folder, so the file does not depend on the
        // working directory. Any existing Param.tmp is overwritten.
        string vFile = Path.Combine(Application.StartupPath, "Param.tmp");
        File.WriteAllText(vFile, vText);
        Console.WriteLine("wrote " + vFile);
        return 0;
    }
}
