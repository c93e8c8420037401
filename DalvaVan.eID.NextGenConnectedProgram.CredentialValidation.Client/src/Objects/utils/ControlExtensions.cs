/*
 * Runs an action on a WinForms control's owning thread when called from another thread, and runs
 * it directly otherwise. Control.Invoke is synchronous, so either way the call returns only after
 * the action has finished.
 */
using System;
using System.Windows.Forms;

namespace DalvaVan.eID.NextGenConnectedProgram.CredentialValidation.Objects.utils
{
    public static class ControlExtensions
    {
        /// <summary>
        /// Runs the action on the control's UI thread.
        /// </summary>
        public static void InvokeIfRequired<T>(this T control, Action<T> action) where T : Control
        {
            if (control.InvokeRequired)
            {
                control.Invoke(action, control);
            }
            else
            {
                action(control);
            }
        }
    }
}
