/*
 * Modal that shows a device's settings as an edit form and uploads them back to the device. The
 * caller passes the device and its settings as parameters. The form edits the Settings object in
 * place through setter lambdas, and the Upload button hands that same object to the device
 * service, with a toast for the outcome. Two helpers each emit one form row, either a labelled
 * enum dropdown or a Telerik numeric box, starting from a given sequence number. Close cancels the
 * surrounding Blazored modal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Blazored.Modal;
using Blazored.Modal.Services;
using Blazored.Toast.Services;
using BreatheXs.Core.Interfaces;
using BreatheXs.Core.Services;
using Jalmebex.Particulates.Enums;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Jalmebex.Particulates.Extensions;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Forms;
using AirXsComms.Enums;
using AirXsComms.Models;
using Jalmebex.Particulates.Models;
using Telerik.Blazor.Components;

namespace BreatheXs.Blazor.Shared
{
    public class DeviceSettingsV100Modal : ComponentBase
    {
        /// <summary>
        /// Shared by the Alarm A and Alarm B threshold labels, where it is joined into the title
        /// attribute of the info icon.
        /// </summary>
        private const string ThresholdTooltip = "Set the Time Weighted Average (TWA) Alarm Threshold based on permissible exposure limits. This is the value that the TWA alarm will trigger on once the exposure threshold is reached. Refer to local guidelines and legislation for recommended exposure limits.";

        /// <summary>
        /// Supplied by the Blazored modal that hosts this component; Cancel uses it to close the
        /// modal.
        /// </summary>
        [CascadingParameter] BlazoredModalInstance BlazoredModal { get; set; }
        /// <summary>
        /// Device and Settings both come from the caller; if either is null the form is left out,
        /// while the Upload and Close buttons still render.
        /// </summary>
        [Parameter] public IDevice Device { get; set; }
        [Parameter] public AirXsSettingsV100 Settings { get; set; }

        [Inject] private IToastService toastService { get; set; }

        [Inject] private IDeviceService deviceService { get; set; }
        /// <summary>
        /// Option lists for the dropdowns, filled once per instance with every value of each enum
        /// in the order Enum.GetValues returns them.
        /// </summary>
        private IEnumerable<ByteOrder> byteOrders = Enum.GetValues(typeof(ByteOrder)).Cast<ByteOrder>();
        private IEnumerable<AlarmConfig> alarmConfigs = Enum.GetValues(typeof(AlarmConfig)).Cast<AlarmConfig>();
        private IEnumerable<AlarmMode> alarmModes = Enum.GetValues(typeof(AlarmMode)).Cast<AlarmMode>();
        private IEnumerable<AlarmInvert> alarmInverts = Enum.GetValues(typeof(AlarmInvert)).Cast<AlarmInvert>();

        /// <summary>
        /// The scroll container and the buttons always render. The form takes sequences 2 to 4, its
        /// content uses 5 to 123, and the buttons continue at 124, so the numbers keep rising
        /// through the markup.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "overflow-y: scroll; height: 425px;");
            if (Settings != null && Device != null)
            {
                builder.OpenComponent<EditForm>(2);
                builder.AddComponentParameter(3, "Model", Settings);
                // The fragment ignores the EditContext it receives and returns BuildFormContent as
                // the form's content; the form builds its own context from Settings as its Model.
                builder.AddAttribute(4, "ChildContent", (RenderFragment<EditContext>)(context => BuildFormContent));
                builder.CloseComponent();
            }
            builder.CloseElement();
            builder.AddMarkupContent(124, "\r\n");

            builder.OpenElement(125, "div");
            builder.AddAttribute(126, "style", "margin-top: 10px;");

            builder.OpenElement(127, "button");
            // The callback's receiver is this component, so the modal re-renders after UploadAsync
            // completes.
            builder.AddAttribute(128, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, UploadAsync));
            builder.AddAttribute(129, "class", "btn btn-primary");
            builder.AddContent(130, "Upload");
            builder.CloseElement();
            builder.AddMarkupContent(131, "\r\n    ");

            builder.OpenElement(132, "button");
            builder.AddAttribute(133, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            builder.AddAttribute(134, "class", "btn btn-danger");
            builder.AddContent(135, "Close");
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Lays out validation, then one row per setting, with each helper taking its first
        /// sequence number. A select row uses ten numbers and a numeric row uses twelve, so each
        /// start follows on directly. For example, Byte Order starts at 9 and covers 9 to 18, the
        /// markup takes 19, and Particle Density starts at 20 and covers 20 to 31. Moving any start
        /// means moving every later one.
        /// </summary>
        private void BuildFormContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<DataAnnotationsValidator>(5);
            builder.CloseComponent();
            builder.AddMarkupContent(6, "\r\n            ");
            builder.OpenComponent<ValidationSummary>(7);
            builder.CloseComponent();
            builder.AddMarkupContent(8, "\r\n\r\n            ");

            AddSelectGroup(builder, 9,
                "<label for=\"byteOrder\">Byte Order</label>\r\n                ",
                byteOrders, Settings.ByteOrder, value => Settings.ByteOrder = value);
            builder.AddMarkupContent(19, "\r\n            ");

            // Particle density allows 2 decimals from 0.01 to 100 in steps of 0.01; the helper
            // takes max before min.
            AddNumericGroup(builder, 20,
                "<label for=\"particleDensity\">Particle Denisty (g/ml)</label> <i class=\"fas fa-info-circle\" data-toggle=\"tooltip\" data-placement=\"right\" title=\"Set a custom particle density based on a specific material type.\"></i>\r\n                ",
                2, 100f, 0.01f, 0.01f, Settings.ParticleDensity,
                value => Settings.ParticleDensity = value, () => Settings.ParticleDensity);
            builder.AddMarkupContent(32, "\r\n            ");

            // Both alarm thresholds allow 1 decimal from 0 to 10000 in steps of 0.1.
            AddNumericGroup(builder, 33,
                "<label for=\"alarmAThreshold\">Alarm A Threshold (mg/m<sup>3</sup>)</label> <i class=\"fas fa-info-circle\" data-toggle=\"tooltip\" data-placement=\"right\" title=\"" + ThresholdTooltip + "\"></i>\r\n                ",
                1, 10000f, 0f, 0.1f, Settings.AlarmAThreshold,
                value => Settings.AlarmAThreshold = value, () => Settings.AlarmAThreshold);
            builder.AddMarkupContent(45, "\r\n            ");

            AddSelectGroup(builder, 46,
                "<label for=\"alarmAChannel\">Alarm A Channel</label>\r\n                ",
                alarmConfigs, Settings.AlarmAChannel, value => Settings.AlarmAChannel = value);
            builder.AddMarkupContent(56, "\r\n            ");

            AddSelectGroup(builder, 57,
                "<label for=\"alarmAMode\">Alarm A Mode</label>\r\n                ",
                alarmModes, Settings.AlarmAMode, value => Settings.AlarmAMode = value);
            builder.AddMarkupContent(67, "\r\n            ");

            AddSelectGroup(builder, 68,
                "<label for=\"alarmAInvert\">Alarm A Invert</label>\r\n                ",
                alarmInverts, Settings.AlarmAInvert, value => Settings.AlarmAInvert = value);
            builder.AddMarkupContent(78, "\r\n\r\n            ");

            AddNumericGroup(builder, 79,
                "<label for=\"alarmBThreshold\">Alarm B Threshold (mg/m<sup>3</sup>)</label> <i class=\"fas fa-info-circle\" data-toggle=\"tooltip\" data-placement=\"right\" title=\"" + ThresholdTooltip + "\"></i>\r\n                ",
                1, 10000f, 0f, 0.1f, Settings.AlarmBThreshold,
                value => Settings.AlarmBThreshold = value, () => Settings.AlarmBThreshold);
            builder.AddMarkupContent(91, "\r\n            ");

            AddSelectGroup(builder, 92,
                "<label for=\"alarmBChannel\">Alarm B Channel</label>\r\n                ",
                alarmConfigs, Settings.AlarmBChannel, value => Settings.AlarmBChannel = value);
            builder.AddMarkupContent(102, "\r\n            ");

            AddSelectGroup(builder, 103,
                "<label for=\"alarmBMode\">Alarm B Mode</label>\r\n                ",
                alarmModes, Settings.AlarmBMode, value => Settings.AlarmBMode = value);
            builder.AddMarkupContent(113, "\r\n            ");

            AddSelectGroup(builder, 114,
                "<label for=\"alarmBInvert\">Alarm B Invert</label>\r\n                ",
                alarmInverts, Settings.AlarmBInvert, value => Settings.AlarmBInvert = value);
        }

        /// <summary>
        /// Builds a labelled dropdown over an enum. The current value is formatted into the
        /// select's value attribute. On change, the binder converts the chosen text back to TEnum
        /// and passes it to setValue, with value as its existing value. Each option reuses the same
        /// three sequence numbers, which Blazor allows for frames repeated in a loop.
        /// </summary>
        private void AddSelectGroup<TEnum>(RenderTreeBuilder builder, int sequence, string label,
            IEnumerable<TEnum> options, TEnum value, Action<TEnum> setValue) where TEnum : struct, Enum
        {
            builder.OpenElement(sequence, "div");
            builder.AddAttribute(sequence + 1, "class", "form-group");
            builder.AddMarkupContent(sequence + 2, label);
            builder.OpenElement(sequence + 3, "select");
            builder.AddAttribute(sequence + 4, "class", "form-control");
            builder.AddAttribute(sequence + 5, "value", BindConverter.FormatValue<TEnum>(value));
            builder.AddAttribute(sequence + 6, "onchange", EventCallback.Factory.CreateBinder<TEnum>(this, setValue, value));
            // Tells the renderer that onchange updates the value attribute, so the next diff keeps
            // the value the user just picked.
            builder.SetUpdatesAttributeName("value");
            // A null option list gives an empty select instead of an exception.
            if (options != null)
            {
                foreach (var option in options)
                {
                    builder.OpenElement(sequence + 7, "option");
                    builder.AddAttribute(sequence + 8, "value", option);
                    // The option text is the enum's display name from the extension helper, while
                    // its value attribute is the enum value itself.
                    builder.AddContent(sequence + 9, Jalmebex.Particulates.Extensions.EnumExtensions.GetDisplayName(option));
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Builds a labelled Telerik numeric box for a float setting. Value, ValueChanged and
        /// ValueExpression work together as a two-way binding: setValue writes the new number into
        /// Settings, and the expression lets validation tie messages to that field.
        /// </summary>
        private void AddNumericGroup(RenderTreeBuilder builder, int sequence, string label, int decimals,
            float max, float min, float step, float value, Action<float> setValue,
            Expression<Func<float>> valueExpression)
        {
            builder.OpenElement(sequence, "div");
            builder.AddAttribute(sequence + 1, "class", "form-group");
            builder.AddMarkupContent(sequence + 2, label);
            builder.OpenComponent<TelerikNumericTextBox<float>>(sequence + 3);
            builder.AddComponentParameter(sequence + 4, "Class", "form-control");
            builder.AddComponentParameter(sequence + 5, "Decimals", decimals);
            builder.AddComponentParameter(sequence + 6, "Max", max);
            builder.AddComponentParameter(sequence + 7, "Min", min);
            builder.AddComponentParameter(sequence + 8, "Step", step);
            builder.AddComponentParameter(sequence + 9, "Value", value);
            // The receiver is this component, so a changed number re-renders the modal and the box
            // then gets the updated Value.
            builder.AddComponentParameter(sequence + 10, "ValueChanged", EventCallback.Factory.Create<float>(this, setValue));
            builder.AddComponentParameter(sequence + 11, "ValueExpression", valueExpression);
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// Each missing parameter raises its own error toast, so when both are null the user sees
        /// the same message twice; rendering goes on without the form.
        /// </summary>
        protected override void OnInitialized()
        {
            if (Device == null)
            {
                toastService.ShowError("There was an error downloading the settings, please try again.");
            }

            if (Settings == null)
            {
                toastService.ShowError("There was an error downloading the settings, please try again.");
            }
        }

        /// <summary>
        /// Checks both parameters again, then awaits the device service's upload and shows its
        /// boolean result as a success or error toast. The null checks throw into this method's own
        /// catch. Every failure, including an exception from the service, therefore ends as an
        /// error toast with the exception message, and nothing reaches the caller.
        /// </summary>
        private async Task UploadAsync()
        {
            try
            {
                if (Settings == null)
                {
                    throw new Exception(
                        "Ther was an error uploading the device settings, please check the settings have been entered correctly.");
                }

                if (Device == null)
                {
                    throw new Exception(
                        "Ther was an error uploading the device settings, please check the settings have been entered correctly.");
                }

                var success = await deviceService.UploadSettingsAsync(Device, Settings);

                if (success)
                {
                    toastService.ShowSuccess("The device settings have been sucessfully updated.");
                }
                else
                {
                    toastService.ShowError(
                        "There was an error whilst trying to set the device settings, please try again.");
                }
            }
            catch (Exception ex)
            {
                toastService.ShowError($"An error has occurred: {ex.Message}");
            }
        }
        /// <summary>
        /// Closes the hosting modal as cancelled, without awaiting the returned task.
        /// </summary>
        private void Cancel()
        {
            BlazoredModal.CancelAsync();
        }
    }
}
