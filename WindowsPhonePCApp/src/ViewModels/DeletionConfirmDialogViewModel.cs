/*
 * A parameterless dialog view model that adds no state or commands of its own to ViewModel.
 */
using System.Linq.Expressions;
using WindowsPhonePCApp.Framework;
using WindowsPhonePCApp.Services;
using WindowsPhonePCApp.Utility;

namespace WindowsPhonePCApp.ViewModels
{
    public class DeletionConfirmDialogViewModel : ViewModel
    {
        public DeletionConfirmDialogViewModel()
            : base()
        {
        }
    }
}
