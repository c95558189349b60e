/*
 * Collects a contact string and feedback text from a dialog and, on submit, sends both as one
 * telemetry event through the log service.
 */
using System.Windows;
using System.Windows.Input;
using Castor.Telemetry;
using WindowsPhonePCApp.Framework;
using WindowsPhonePCApp.Services;
using WindowsPhonePCApp.Utility;

namespace WindowsPhonePCApp.ViewModels
{
    public class FeedbackViewModel : ViewModel
    {
        private readonly ILogService logService;

        public FeedbackViewModel(ILogService logService)
        {
            Argument.Check(() => logService).IsNotNull();

            this.logService = logService;
        }

        public ICommand SubmitFeedBack
        {
            get
            {
                return GetCommand(() =>
                {
                    // Null or empty feedback sends nothing, even when a contact is filled in; the
                    // contact may be null or empty when feedback is present.
                    if (!string.IsNullOrEmpty(feedback))
                    {
                        // Arguments alternate key and value, contact under one key and feedback
                        // under the other, followed by the event identifier.
                        logService.TelemetryLog("contact", contact, "feedback", feedback, TelemetryEvents.SubmitFeedback);
                    }
                });
            }
        }

        string contact;

        public string Contact
        {
            get { return contact; }
            set
            {
                if (contact != value)
                {
                    contact = value;
                    NotifyPropertyChanged(() => Contact);
                }
            }
        }

        string feedback;

        public string Feedback
        {
            get { return feedback; }
            set
            {
                if (feedback != value)
                {
                    feedback = value;
                    NotifyPropertyChanged(() => Feedback);
                }
            }
        }
    }
}
