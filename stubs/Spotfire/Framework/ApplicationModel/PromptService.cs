// Stands in for the host API: prompts. A prompt model is shown with the Form view registered for
// its type (a form taking the model in its constructor), as a modal dialog.
using System;
using System.Windows.Forms;
using Spotfire.Dxp.Application.Extension;

namespace Spotfire.Dxp.Framework.ApplicationModel
{
    public sealed class PromptService
    {
        private readonly ExtensionRegistry m_registry;

        internal PromptService(ExtensionRegistry registry)
        {
            m_registry = registry;
        }

        public bool IsPromptingAllowed { get; internal set; } = true;

        /// <summary>
        /// Shows the model's view; a dialog not closed with OK cancels the prompt.
        /// </summary>
        internal void Prompt(object model)
        {
            Type viewType;
            if (!m_registry.Views.Views.TryGetValue(Tuple.Create(typeof(Form), model.GetType()), out viewType))
                throw new InvalidOperationException("No view is registered for the prompt model " + model.GetType().FullName + ".");
            using (Form form = (Form)Activator.CreateInstance(viewType, model))
            {
                if (form.ShowDialog() != DialogResult.OK)
                    throw new PromptCanceledException("The prompt " + form.Text + " was cancelled.");
            }
        }
    }
}
