/*
 * Starts a Windows Forms viewer whose dependent assemblies are packed as deflate-compressed blobs
 * in the executable's "temp" resource set. Main attaches Resolver to AssemblyResolve before
 * calling Init.Start. Worksheets and Viewer are referenced only inside Init.Start, so their
 * assemblies are requested after the handler is in place. Resolver turns each requested name into
 * a resource key, inflates and loads the blob, and caches every outcome under a lock.
 */
using SMath.Viewer;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;

namespace Runner
{
    class Program
    {
        #region Properties + Fields

        /// <summary>
        /// Keyed by resource name; a null value records a miss so it is neither looked up nor
        /// reported again.
        /// </summary>
        private static Dictionary<string, Assembly> assemblies =
            new Dictionary<string, Assembly>();

        /// <summary>
        /// Serializes Resolver, since the Dictionary is not safe for concurrent use.
        /// </summary>
        private static object locker = new object();

        #endregion

        #region Methods

        [STAThread]
        static void Main(string[] args)
        {
            AppDomain.CurrentDomain.AssemblyResolve += Resolver;

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            Init.Start();
        }

        static Assembly Resolver(object sender, ResolveEventArgs args)
        {
            lock (locker)
            {
                var assemblyName = args.Name.Split(',')[0].Replace(".", "_") + ".dll";

                if (assemblies.ContainsKey(assemblyName))
                {
                    return assemblies[assemblyName];
                }


                var parent = Assembly.GetExecutingAssembly();
                var rm = new System.Resources.ResourceManager("temp", parent);

                if (rm == null)
                    MessageBox.Show(
                        string.Format("No Resources found in '{0}'.", parent.GetName().Name));

                var data = rm.GetObject(assemblyName, System.Globalization.CultureInfo.InvariantCulture);
                if (data == null)
                {
                    // Missing translations are normal: only libraries are reported, once.
                    if (!assemblyName.EndsWith("_resources.dll"))
                        MessageBox.Show(
                            string.Format("No '{0}' found in '{1}'.", assemblyName, parent.GetName().Name));
                    // Caching the null makes repeat requests return at the ContainsKey check
                    // without another message.
                    assemblies.Add(assemblyName, null);
                    return null;
                }

                // The resource value is expected to be a byte array holding the compressed image.
                var assembly = Assembly.Load(Decompress((byte[])data));

                assemblies.Add(assemblyName, assembly);

                return assembly;
            }
        }

        private static byte[] Decompress(byte[] data)
        {
            var output = new System.IO.MemoryStream();
            using (var input = new System.IO.MemoryStream(data))
            {
                using (var dstream = new System.IO.Compression.DeflateStream(
                  input, System.IO.Compression.CompressionMode.Decompress, true))
                {
                    int numRead;
                    var buffer = new byte[100];
                    while ((numRead = dstream.Read(buffer, 0, buffer.Length)) != 0)
                    {
                        output.Write(buffer, 0, numRead);
                    }

                    // Rewinds the stream so the copy into res starts from the first inflated byte.
                    output.Position = 0;

                    var res = new byte[output.Length];

                    output.Read(res, 0, res.Length);

                    return res;
                }
            }
        }

        #endregion
    }

    class Init
    {
        #region Methods

        public static void Start()
        {
            new Worksheets(Assembly.GetExecutingAssembly());

            // Blocks until the viewer window closes.
            Application.Run(new Viewer());
        }

        #endregion
    }
}
