// Stands in for the host API: a tool an add-in puts in a menu, run on a context of type T.
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Spotfire.Dxp.Framework.License;

namespace Spotfire.Dxp.Application.Extension
{
    internal interface ITool
    {
        string MenuText { get; }
        LicensedFunction LicensedFunction { get; }
        System.Type ContextType { get; }

        /// <summary>
        /// Runs the tool and returns the prompt models it yields, one at a time: the tool goes on
        /// once the caller has shown the prompt.
        /// </summary>
        IEnumerable<object> Run(object context);
    }

    public abstract class CustomTool<T> : ITool
    {
        private readonly string m_text;
        private readonly LicensedFunction m_license;

        protected CustomTool(string text, LicensedFunction license = null, MenuCategory category = null, Image icon = null)
        {
            m_text = text;
            m_license = license;
        }

        protected virtual bool IsEnabledCore(T context)
        {
            return true;
        }

        protected virtual bool IsVisibleCore(T context)
        {
            return true;
        }

        protected virtual string GetMenuTextCore()
        {
            return m_text;
        }

        protected virtual bool GetSupportsPromptingCore()
        {
            return false;
        }

        protected virtual void ExecuteCore(T context)
        {
        }

        protected virtual IEnumerable<object> ExecuteAndPromptCore(T context)
        {
            ExecuteCore(context);
            return Enumerable.Empty<object>();
        }

        string ITool.MenuText
        {
            get { return m_text; }
        }

        LicensedFunction ITool.LicensedFunction
        {
            get { return m_license; }
        }

        System.Type ITool.ContextType
        {
            get { return typeof(T); }
        }

        IEnumerable<object> ITool.Run(object context)
        {
            T typed = (T)context;
            if (!IsVisibleCore(typed) || !IsEnabledCore(typed))
                throw new System.InvalidOperationException("The tool " + m_text + " is not enabled here.");
            if (GetSupportsPromptingCore())
                return ExecuteAndPromptCore(typed);
            ExecuteCore(typed);
            return Enumerable.Empty<object>();
        }
    }
}
