/*
 * Base class for the test classes. Each instance gets a new temp folder that serves as the
 * database server, seeds the rows that the default Param.tmp refers to, and starts a thread that
 * closes forms. Tests call Login or Open to write Param.tmp next to the program and create a
 * session. They reach the library's static settings and private fields by reflection, and query
 * the folder with Sql, Scalar and Count. Param.tmp and the static settings are process-wide, so
 * tests must not run side by side, and parallelization is off.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using BaseTools.DBControl;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Each test gets its own stand-in database folder and Param.tmp, and fresh static settings.
    /// Message boxes are closed from another thread; their texts are kept in Shown.
    /// </summary>
    public abstract class TestBase : IDisposable
    {
        /// <summary>
        /// A new GUID for each instance keeps each test's database files apart; Dispose deletes the
        /// folder.
        /// </summary>
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), "fis_test_" + Guid.NewGuid().ToString("N"));
        protected readonly List<string> Shown = new List<string>();
        private readonly Thread mCloser;
        /// <summary>
        /// Dispose sets this on the test thread and the closer loop reads it; volatile makes the
        /// change visible to that loop.
        /// </summary>
        private volatile bool mStop;
        public const string ProductDB = "P900";
        protected const string PS = ProductDB + "..PRODUCT_STATUS";

        protected TestBase()
        {
            Directory.CreateDirectory(Folder);
            ResetSettings();
            TProperty.serverName = Folder;
            // These rows match the defaults of Login: WS 2A maps to table SA_TEST, implement 1 is
            // FIX-01, and product 900 lives in database P900 with customer 7.
            Sql("insert into fisdb..wsfunc(WS, FunctionName, Test_SPName, Test_TableName, ProcessID) values('2A', 'SA Test', '', 'SA_TEST', 1)");
            Sql("insert into fisdb..PUB_IMPLEMENT(ImplementID, ImplementName) values(1, 'FIX-01')");
            Sql("insert into fisdb..Product(ProductID, ProductName, DatabaseName, CustomerID) values(900, 'P900', 'P900', 7)");
            // A background thread does not keep the process alive if Dispose is never reached.
            mCloser = new Thread(CloseMessageBoxes) { IsBackground = true };
            mCloser.Start();
        }

        public virtual void Dispose()
        {
            // The loop must stop and be joined before the folder is deleted. Join waits about one
            // 50 ms sleep plus one pass over the open forms.
            mStop = true;
            mCloser.Join();
            Directory.Delete(Folder, true);
        }

        /// <summary>
        /// Clears the library's process-wide settings, so the next instance loads Param.tmp afresh.
        /// </summary>
        protected static void ResetSettings()
        {
            // Literal constants are skipped because they cannot be set. Bool fields get false and
            // every other field gets an empty string, so each of those fields must accept a
            // string.
            foreach (FieldInfo vField in Attributes.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => !f.IsLiteral))
                vField.SetValue(null, vField.FieldType == typeof(bool) ? (object)false : "");
        }

        /// <summary>
        /// Sets one of the library's process-wide settings.
        /// </summary>
        protected static void SetAttribute(string aName, string aValue)
        {
            Attributes.GetField(aName).SetValue(null, aValue);
        }

        private static Type Attributes
        {
            // The settings type is found by its full name in the library's assembly. If no type
            // has that name, this returns null and the callers throw.
            get { return typeof(PUB_TEST_FUNC_DLL.TPUB_TEST_FUNC_DLL).Assembly.GetType("PUB_TEST_FUNC_DLL.TAttributeCollection"); }
        }

        /// <summary>
        /// Writes Param.tmp beside the program as the login client does; null values leave a key out.
        /// </summary>
        protected void Login(string aWS = "2A", string aProductDB = ProductDB, double aAgeSeconds = 0, string aProductID = "900")
        {
            // Param.tmp is INI text. LastLoginDate is now minus the age, so 2100 seconds gives a
            // stamp 35 minutes ago. A null ProductDB drops that line entirely.
            string vText = "[Public]\r\nFIS_PASS_DLL=\r\n[Login]\r\nServer=" + Folder + "\r\nWebmaster=\r\nLastLogin=U001\r\n"
                + "LastLoginDate=" + DateTime.Now.AddSeconds(-aAgeSeconds).ToString("yyyy/MM/dd HH:mm:ss") + "\r\n"
                + "[Database]\r\n" + (aProductDB == null ? "" : "ProductDB=" + aProductDB + "\r\n")
                + "ProductID=" + aProductID + "\r\nWS=" + aWS + "\r\nImplement=1\r\nPdLine=L1\r\nArea=3\r\n";
            File.WriteAllText(Path.Combine(Application.StartupPath, "Param.tmp"), vText);
        }

        protected PUB_TEST_FUNC_DLL.TPUB_TEST_FUNC_DLL Open(string aWS = "2A")
        {
            // Open does not reset settings, so a second Open within one test reuses what is
            // already loaded; Reopen resets first.
            Login(aWS);
            return new PUB_TEST_FUNC_DLL.TPUB_TEST_FUNC_DLL();
        }

        /// <summary>
        /// A new session in the same process: the settings are cleared, so Param.tmp is read again.
        /// </summary>
        protected PUB_TEST_FUNC_DLL.TPUB_TEST_FUNC_DLL Reopen(string aWS = "2A", string aProductID = "900", double aAgeSeconds = 0)
        {
            // ProductDB is not passed, so it keeps its default P900.
            ResetSettings();
            Login(aWS, aAgeSeconds: aAgeSeconds, aProductID: aProductID);
            return new PUB_TEST_FUNC_DLL.TPUB_TEST_FUNC_DLL();
        }

        protected DataTable Sql(string aSql)
        {
            // serverName is set again before each query, so every query goes to this test's
            // folder.
            TProperty.serverName = Folder;
            return new TDBTOOLS(new TProperty(), true, "Tests").ExecuteQueryCommand(aSql).Tables[0];
        }

        protected object Scalar(string aSql)
        {
            // Takes the first cell of the first row; an empty result throws.
            return Sql(aSql).Rows[0][0];
        }

        protected int Count(string aTable, string aWhere)
        {
            return Convert.ToInt32(Scalar("select count(*) from " + aTable + " where " + aWhere));
        }

        protected static T Field<T>(object aObject, string aName)
        {
            // Only fields declared on the runtime type are found. An unknown name makes GetField
            // return null, and the call then throws.
            return (T)aObject.GetType().GetField(aName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(aObject);
        }

        private void CloseMessageBoxes()
        {
            while (!mStop)
            {
                // The open forms are copied to a list first, because closing a form changes
                // Application.OpenForms during the loop.
                foreach (Form vForm in Application.OpenForms.Cast<Form>().ToList())
                {
                    try
                    {
                        // Shown is locked because this thread writes it while the test thread may
                        // read it. A form without msgbox_text adds only its controls' texts.
                        lock (Shown)
                            Shown.Add(vForm.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(vForm)
                                + " " + string.Join(" ", vForm.Controls.Cast<Control>().Select(c => c.Text)));
                        // Closing goes through Invoke so it runs on the thread that owns the form.
                        // Any exception, such as from a form already gone, is ignored, and the
                        // next poll carries on.
                        vForm.Invoke(new Action(vForm.Close));
                    }
                    catch (Exception)
                    {
                    }
                }
                Thread.Sleep(50);
            }
        }
    }
}
