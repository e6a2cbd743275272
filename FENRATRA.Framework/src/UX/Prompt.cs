/*
 * Wraps a task dialog as a message box. A Prompt keeps the caption, texts, icons, custom command
 * buttons, standard buttons and an optional checkbox in plain properties. Show copies them onto a
 * new TaskDialog, shows it and packs the outcome into a PromptResult. The button and result enums
 * use the task dialog's own numbers, so values cross between them by a plain cast. The static Show
 * overloads build a throwaway Prompt inside a using block, so its dialog is disposed once the
 * result is in hand.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Windows.API.Library;

namespace FENRATRA.UX
{
    /// <summary>
    /// The standard buttons a prompt can show; the values are the task dialog's own.
    /// </summary>
    [Flags]
    [ComVisible(true)]
    public enum PromptStandardButtons
    {
        /// <summary>
        /// None is zero, so a prompt that keeps this value and has no custom buttons gets an OK
        /// button from Show.
        /// </summary>
        None = 0,
        OK = TaskDialogStandardButtons.Ok,
        Yes = TaskDialogStandardButtons.Yes,
        No = TaskDialogStandardButtons.No,
        Cancel = TaskDialogStandardButtons.Cancel,
        Retry = TaskDialogStandardButtons.Retry,
        Close = TaskDialogStandardButtons.Close,
        Help = TaskDialogStandardButtons.Help
    }

    /// <summary>
    /// The standard button that closed a prompt.
    /// </summary>
    [ComVisible(true)]
    public enum PromptStandardButton
    {
        /// <summary>
        /// Each member takes the task dialog result's value so that PromptResult can cast the
        /// result straight across; a value outside this list still casts but matches no name.
        /// </summary>
        None = TaskDialogResult.None,
        OK = TaskDialogResult.Ok,
        Yes = TaskDialogResult.Yes,
        No = TaskDialogResult.No,
        Cancel = TaskDialogResult.Cancel,
        Retry = TaskDialogResult.Retry,
        Close = TaskDialogResult.Close,
        Help = TaskDialogResult.Help
    }

    /// <summary>
    /// The icons Show can put in the main area and the footer; GetIcon folds the blue variants into
    /// their plain system icons and gives no icon for None.
    /// </summary>
    [ComVisible(true)]
    public enum PromptStandardIcon
    {
        None,
        Warning,
        Error,
        Information,
        Shield,
        Advisory,
        Blue,
        BlueShield,
        BlueInfo
    }

    /// <summary>
    /// A custom command button: the name is returned in PromptResult.CustomButtonClicked.
    /// </summary>
    [ComVisible(true)]
    public class PromptButton
    {
        public PromptButton(string name, string text) : this(name, text, null) { }
        /// <summary>
        /// Note may be null, as the two-argument constructor passes it.
        /// </summary>
        public PromptButton(string name, string text, string note)
        {
            Name = name;
            Text = text;
            Note = note;
        }
        public string Name { get; set; }
        public string Text { get; set; }
        public string Note { get; set; }
    }

    [ComVisible(true)]
    public class PromptButtonCollection : List<PromptButton>, IPromptButtonCollection
    {
    }

    [ComVisible(true)]
    public class PromptResult
    {
        public PromptResult(TaskDialogResult result) : this(result, null, false) { }
        /// <summary>
        /// The standard button is cast from the task dialog result by value, which relies on the
        /// two enums sharing numbers.
        /// </summary>
        public PromptResult(TaskDialogResult result, string customButton, bool checkboxChecked)
        {
            StandardButton = (PromptStandardButton)result;
            CustomButtonClicked = customButton;
            CheckboxChecked = checkboxChecked;
        }
        public PromptStandardButton StandardButton { get; private set; }
        /// <summary>
        /// The name of the custom button clicked, or null when a standard button closed the prompt.
        /// </summary>
        public string CustomButtonClicked { get; private set; }
        public bool CheckboxChecked { get; private set; }
    }

    /// <summary>
    /// A message box built on a task dialog, the same way ProgressDialog is.
    /// </summary>
    [ComVisible(true)]
    public class Prompt : IDisposable
    {
        /// <summary>
        /// Holds the dialog from the latest Show so that Dispose can release it; it stays null
        /// until Show runs.
        /// </summary>
        private TaskDialog td;

        public Prompt(string caption, string instruction) : this(caption, instruction, IntPtr.Zero) { }
        /// <summary>
        /// A new prompt has no standard buttons, an empty Buttons collection and command links
        /// turned on.
        /// </summary>
        public Prompt(string caption, string instruction, IntPtr owner)
        {
            Caption = caption;
            Instruction = instruction;
            Owner = owner;
            Buttons = new PromptButtonCollection();
            StandardButtons = PromptStandardButtons.None;
            UseCommandLinks = true;
        }

        public IntPtr Owner { get; set; }
        public string Caption { get; set; }
        public string Instruction { get; set; }
        public string Content { get; set; }
        public string ExpandedContent { get; set; }
        public PromptExpandoMode ExpandoMode { get; set; }
        public string ExpandedControlText { get; set; }
        public string CollapsedControlText { get; set; }
        public string FooterText { get; set; }
        public PromptStandardIcon FooterIcon { get; set; }
        public PromptStandardIcon MainIcon { get; set; }
        public PromptButtonCollection Buttons { get; set; }
        public PromptStandardButtons StandardButtons { get; set; }
        public bool UseCommandLinks { get; set; }
        public bool ShowCheckbox { get; set; }
        public string CheckboxText { get; set; }
        public bool CheckboxChecked { get; set; }
        public bool Minimizable { get; set; }

        /// <summary>
        /// Adds or removes the Cancel standard button.
        /// </summary>
        public bool ShowCancel
        {
            // Example: with StandardButtons = OK | Cancel, setting false clears only the Cancel
            // bit and leaves OK; setting true on None gives Cancel alone.
            get { return (StandardButtons & PromptStandardButtons.Cancel) != 0; }
            set { StandardButtons = value ? StandardButtons | PromptStandardButtons.Cancel : StandardButtons & ~PromptStandardButtons.Cancel; }
        }

        /// <summary>
        /// Every property is read at call time. When ShowCheckbox is set, the checkbox state is
        /// written back to CheckboxChecked, so a second Show starts from the user's last choice.
        /// </summary>
        public PromptResult Show()
        {
            UX.Init();
            td = new TaskDialog();
            td.Caption = Caption;
            td.Instruction = Instruction;
            td.Content = Content;
            td.Icon = GetIcon(MainIcon);
            td.ExpandedText = ExpandedContent;
            td.ExpandedControlText = ExpandedControlText;
            td.CollapsedControlText = CollapsedControlText;
            td.FooterText = FooterText;
            td.FooterIcon = GetIcon(FooterIcon);
            td.Minimizable = Minimizable;
            td.Owner = Owner;
            td.StartupLocation = TaskDialogStartupLocation.CenterOwner;
            td.UseCommandLinks = UseCommandLinks;
            // Custom buttons are added in list order; their names, not their texts, come back in
            // PromptResult.CustomButtonClicked.
            foreach (PromptButton b in Buttons)
                td.Controls.Add(new TaskDialogButton(b.Name, b.Text, b.Note));
            // A prompt with no button at all still gets an OK to close it with.
            td.StandardButtons = StandardButtons == PromptStandardButtons.None && Buttons.Count == 0 ? TaskDialogStandardButtons.Ok : (TaskDialogStandardButtons)StandardButtons;
            if (ShowCheckbox)
            {
                td.CheckBoxText = CheckboxText;
                td.CheckBoxChecked = CheckboxChecked;
            }
            TaskDialogResult r = td.Show();
            // Without ShowCheckbox the result reports the property's own value, which is false
            // unless the caller set it.
            if (ShowCheckbox) CheckboxChecked = td.CheckBoxChecked;
            return new PromptResult(r, td.ClickedButton, CheckboxChecked);
        }

        public static PromptResult Show(string instruction, string caption, PromptStandardButtons buttons, PromptStandardIcon icon)
        {
            // These overloads take the instruction before the caption, unlike the constructor; the
            // nine-argument overload passes them on in the constructor's order.
            return Show(instruction, caption, buttons, icon, IntPtr.Zero, PromptDefaultStandardButton.Button1, null, PromptStandardIcon.None, null);
        }

        public static PromptResult Show(string instruction, string caption, PromptStandardButtons buttons, PromptStandardIcon icon, IWin32Window owner)
        {
            // A null owner becomes IntPtr.Zero; otherwise the window's handle is used.
            return Show(instruction, caption, buttons, icon, owner == null ? IntPtr.Zero : owner.Handle, PromptDefaultStandardButton.Button1, null, PromptStandardIcon.None, null);
        }

        public static PromptResult Show(string instruction, string caption, PromptStandardButtons buttons, PromptStandardIcon icon, IntPtr owner, PromptDefaultStandardButton def, string details)
        {
            return Show(instruction, caption, buttons, icon, owner, def, details, PromptStandardIcon.None, null);
        }

        public static PromptResult Show(string instruction, string caption, PromptStandardButtons buttons, PromptStandardIcon icon, IntPtr owner, PromptDefaultStandardButton def, string details, PromptStandardIcon footerIcon, string footer)
        {
            // The result is built before the using block ends and disposes the dialog.
            using (Prompt p = new Prompt(caption, instruction, owner))
            {
                p.StandardButtons = buttons;
                p.MainIcon = icon;
                p.Content = details;
                p.FooterIcon = footerIcon;
                p.FooterText = footer;
                return p.Show();
            }
        }

        /// <summary>
        /// Information and BlueInfo share one icon, as do Shield and BlueShield; Advisory shows the
        /// question icon and Blue the application icon; None or any unlisted value gives null.
        /// </summary>
        private static Icon GetIcon(PromptStandardIcon icon)
        {
            switch (icon)
            {
                case PromptStandardIcon.Warning: return SystemIcons.Warning;
                case PromptStandardIcon.Error: return SystemIcons.Error;
                case PromptStandardIcon.Information:
                case PromptStandardIcon.BlueInfo: return SystemIcons.Information;
                case PromptStandardIcon.Shield:
                case PromptStandardIcon.BlueShield: return SystemIcons.Shield;
                case PromptStandardIcon.Advisory: return SystemIcons.Question;
                case PromptStandardIcon.Blue: return SystemIcons.Application;
                default: return null;
            }
        }

        /// <summary>
        /// Only the dialog from the latest Show is disposed; a prompt that was never shown has
        /// nothing to release.
        /// </summary>
        public void Dispose()
        {
            if (td != null) td.Dispose();
        }
    }
}
