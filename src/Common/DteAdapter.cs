using System;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Text;

namespace SyvoRix.VS10X.Common
{
    /// <summary>
    /// Reaches the running Visual Studio automation model; outside Visual Studio DTE2 is null.
    /// </summary>
    public class DteAdapter
    {
        public DTE2 DTE2 { get; private set; }
        public OptionsService OptionsService { get; private set; }

        public DteAdapter(ITextBuffer textBuffer)
        {
            try
            {
                DTE2 = Package.GetGlobalService(typeof(DTE)) as DTE2;
            }
            catch (Exception exc)
            {
                Xout.LogExc(exc);
            }
            OptionsService = new OptionsService();
        }

        /// <summary>
        /// The code model of the project item that holds the document's file, or null.
        /// </summary>
        public FileCodeModel2 GetTextDocumentFcm(ITextDocument textDocument)
        {
            if (DTE2 == null || textDocument == null)
                return null;
            ProjectItem projectItem = DTE2.Solution.FindProjectItem(textDocument.FilePath);
            return projectItem == null ? null : projectItem.FileCodeModel as FileCodeModel2;
        }
    }
}
