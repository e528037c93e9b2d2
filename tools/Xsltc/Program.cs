/*
 * Takes an output path, a namespace and one or more stylesheet paths, and compiles each stylesheet
 * into a public abstract sealed type in a dynamic assembly saved at the output path. It prints
 * every compiler error and warning, counts only the errors, and saves the assembly only when there
 * are none. It returns 2 for too few arguments, 1 when compilation failed and 0 after saving.
 */
using System;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Xml;
using System.Xml.Xsl;

namespace Xsltc
{
    /// <summary>
    /// Compiles XSLT stylesheets into one assembly, one type per stylesheet named after its file,
    /// which XslCompiledTransform.Load(Type) loads.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Usage: Xsltc output.dll namespace stylesheet.xslt...
        /// </summary>
        private static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("Usage: Xsltc output.dll namespace stylesheet.xslt...");
                return 2;
            }

            string outputPath = Path.GetFullPath(args[0]);
            string fileName = Path.GetFileName(outputPath);
            // The assembly is named after the output file without its extension. Its directory is
            // given so that Save writes the file there.
            var assemblyName = new AssemblyName(Path.GetFileNameWithoutExtension(fileName));
            AssemblyBuilder assemblyBuilder = AppDomain.CurrentDomain.DefineDynamicAssembly(
                assemblyName, AssemblyBuilderAccess.Save, Path.GetDirectoryName(outputPath));
            // The module's file name is the output file name, so saving it produces the
            // single-file assembly.
            ModuleBuilder moduleBuilder = assemblyBuilder.DefineDynamicModule(assemblyName.Name, fileName);

            int errors = 0;
            for (int i = 2; i < args.Length; i++)
            {
                // For example, "Out.dll My.Ns a/Report.xslt" gives the type My.Ns.Report.
                string typeName = args[1] + "." + Path.GetFileNameWithoutExtension(args[i]);
                TypeBuilder typeBuilder = moduleBuilder.DefineType(typeName,
                    TypeAttributes.Public | TypeAttributes.Abstract | TypeAttributes.Sealed);
                using (XmlReader reader = XmlReader.Create(args[i]))
                {
                    // CompileToType fills the given type builder. Debug output is off and no
                    // script assembly path is given. Warnings are printed but not counted.
                    foreach (System.CodeDom.Compiler.CompilerError error in
                        XslCompiledTransform.CompileToType(reader, XsltSettings.Default, new XmlUrlResolver(), false, typeBuilder, null))
                    {
                        Console.Error.WriteLine(error.ToString());
                        if (!error.IsWarning)
                        {
                            errors++;
                        }
                    }
                }

                // The type is completed even when this stylesheet had errors, before the next one
                // is compiled.
                typeBuilder.CreateType();
            }

            // When there are errors, the tool returns without saving, so no output file is
            // written.
            if (errors > 0)
            {
                return 1;
            }

            assemblyBuilder.Save(fileName);
            return 0;
        }
    }
}
