/*
 * Code-behind for a certificate action dialog that reads its state from a GPAActionCertViewModel
 * found in DataContext and writes that state back. The suggestion box passes the chosen issuing
 * provider into the view model's shared data model, and each text change recomputes CanAction. A
 * preview handler on the action button then reads CanAction to let a press through or stop it. Any
 * exception in a handler is logged, and the UI keeps running.
 */
using ValleVia.Helpers;
using ValleVia.ViewModels.Dialogs.Certificate;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ValleVia.Views.Dialogs.Certificate
{
    /// <summary>
    /// Interaction logic for GPAActionCertificateUControl.xaml
    /// </summary>
    public partial class GPAActionCertificateUControl : UserControl
    {
        #region "Field"
        private readonly log4net.ILog Logger = log4net.LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAActionCertificateUControl)));
        #endregion
        public GPAActionCertificateUControl()
        {
            this.InitializeComponent();
        }
        private void AutoSuggestBox_SuggestionChosen(Wpf.Ui.Controls.AutoSuggestBox sender, Wpf.Ui.Controls.AutoSuggestBoxSuggestionChosenEventArgs args)
        {
            try
            {
                if (this.DataContext is GPAActionCertViewModel viewModel)
                {
                    // The `as` cast yields null when the chosen item is not an
                    // IssuingProviderDataObj, so such a choice clears the selected provider. With
                    // no shared data model, `?.` skips the assignment.
                    viewModel.DialogAddCertSharedDataModel?.Let(it => it.SelectedCertificateProvider = args.SelectedItem as API.Object.Normal.Workflow.GPAWorkflowCertProfileDataObj.IssuingProviderDataObj);
                }
            }
            catch (Exception ex)
            {
                this.Logger.Error(ex);
            }
        }
        /// <summary>
        /// The action is allowed only when the policy is checked, the box holds text and a package is chosen.
        /// CheckedPolicy.Value throws if it is null, and that exception is logged.
        /// </summary>
        private void AutoSuggestBox_TextChanged(Wpf.Ui.Controls.AutoSuggestBox sender, Wpf.Ui.Controls.AutoSuggestBoxTextChangedEventArgs args)
        {
            try
            {
                if (this.DataContext is GPAActionCertViewModel viewModel)
                {
                    viewModel.CanAction = viewModel.CheckedPolicy.Value && !string.IsNullOrEmpty(sender.Text) && viewModel.DialogAddCertSharedDataModel?.SelectedCertificatePackage != null;
                }
            }
            catch (Exception ex)
            {
                this.Logger.Error(ex);
            }
        }
        private void AutoSuggesBoxCA_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The suggestion list opens on any press, so the user sees the providers before
                // typing anything.
                this.AutoSuggesBoxCA.IsSuggestionListOpen = true;
            }
            catch (Exception ex)
            {
                this.Logger.Error(ex);
            }
        }
        private void BtnCertAction_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // PreviewMouseDown tunnels before the button handles the press, so marking it
                // handled here stops the click. If DataContext is not this view model, the press
                // goes through.
                if (this.DataContext is GPAActionCertViewModel viewModel 
                            && viewModel.CanAction == false)
                {
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                this.Logger.Error(ex);
            }
        }
    }
}
