/*
 * Downloads a WSDL, turns it into SOAP client proxy code and compiles that code in memory, all
 * once in the constructor. Afterwards CreateInstance builds proxy objects from the compiled
 * assembly by type name, and Invoke calls their methods by name through reflection.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Net;
using System.Reflection;
using System.Web.Services.Description;
using Microsoft.CSharp;

namespace GarriRen
{
    /// <summary>
    /// Calls a SOAP web service known only by its WSDL: the client proxy is generated from the WSDL and compiled in memory.
    /// </summary>
    class WebServiceAccessor
    {
        /// <summary>
        /// The in-memory assembly that holds the generated proxy classes; only the constructor sets
        /// it.
        /// </summary>
        private Assembly proxy;

        public WebServiceAccessor(string wsdlUrl)
        {
            WebClient wClient = new WebClient();
            ServiceDescription descricao = ServiceDescription.Read(wClient.OpenRead(wsdlUrl));
            wClient.Dispose();
            ServiceDescriptionImporter importador = new ServiceDescriptionImporter();
            importador.ProtocolName = "Soap";
            importador.Style = ServiceDescriptionImportStyle.Client;
            importador.AddServiceDescription(descricao, null, null);
            // The namespace has no name, so the generated proxy types are top-level and
            // CreateInstance takes the bare type name.
            CodeNamespace espacoNomes = new CodeNamespace();
            CodeCompileUnit unidade = new CodeCompileUnit();
            unidade.Namespaces.Add(espacoNomes);
            importador.Import(espacoNomes, unidade);
            CompilerParameters parametros = new CompilerParameters(new string[] { "System.dll", "System.Xml.dll", "System.Web.Services.dll" });
            parametros.GenerateInMemory = true;
            CompilerResults resultado = new CSharpCodeProvider().CompileAssemblyFromDom(parametros, unidade);
            if (resultado.Errors.HasErrors)
            {
                // Only the first compiler error is reported.
                throw new Exception(resultado.Errors[0].ErrorText);
            }
            this.proxy = resultado.CompiledAssembly;
        }

        public object CreateInstance(string typeName)
        {
            // Assembly.CreateInstance returns null when no type has that name.
            return this.proxy.CreateInstance(typeName);
        }

        public object Invoke(object service, string methodName, params object[] args)
        {
            // GetMethod looks up the name alone, so overloads of methodName make it throw, and a
            // missing method gives null, which then fails on Invoke.
            return service.GetType().GetMethod(methodName).Invoke(service, args);
        }
    }
}
