using System;
using System.Windows.Forms;
using FENRATRA.Utils;
using System.Runtime.InteropServices;

namespace FENRATRA.UX
{
    /// <summary>
    /// UX implements this by forwarding to its static Enabled, so every implementation reads one
    /// shared value.
    /// </summary>
    [ComVisible(true)]
    [Guid("A70DA601-CA3D-42a3-B619-272145ECC171")]
    public interface IUX
    {
       bool Enabled { get; set; }

    }

    /// <summary>
    /// GetHandle works as a factory. COM clients cannot call constructors with arguments, so this
    /// lets them wrap an HWND.
    /// </summary>
    [ComVisible(true)]
    [Guid("D132B521-AA9F-4463-98BB-C2EF9B88F943")]
    public interface IWindowHandle
    {
        IntPtr Handle { get; }
        WindowHandle GetHandle(IntPtr hwnd);
    }

    /// <summary>
    /// Add-only: COM callers cannot remove or index buttons through this interface.
    /// </summary>
    [ComVisible(true)]
    [Guid("4EE5C6CD-56B7-4cea-B677-742DBAF88512")]
    public interface IPromptButtonCollection
    {
        /// <summary>
        /// Add a button to the prompt.
        /// </summary>
        /// <param name="btn"></param>
        void Add(PromptButton btn);
    }

    /// <summary>
    /// Disposable prompt contract whose members mirror task dialog options. Owner is a raw IntPtr;
    /// WindowHandle converts between that and IWin32Window when an overload wants the other form.
    /// </summary>
    [ComVisible(true)]
    [Guid("92BA9934-EE41-4810-B965-15138D14694A")]
    public interface IPrompt : IDisposable
    {
        /// <summary>
        /// The notsaved text set during runtime, used by forms.
        /// </summary>
        string NotSaved { get; }

        /// <summary>
        /// Set the optional window handle for a parent
        /// </summary>
        IntPtr Owner { get; set; }

        /// <summary>
        /// The name of the prompt for saving positional data in the registry.
        /// Set automatically if using an included prompt.
        /// </summary>
        string Name { get; set; }
        /// <summary>
        /// The setting provider for maintaining positional data.
        /// Set automatically if using an included prompt, otherwise null
        /// </summary>
        Settings Settings { get; set; }

        /// <summary>
        /// Should the cancel button be shown.
        /// </summary>
        /// <remarks>
        /// Depreciated, use StandardButtons
        /// </remarks>
        [Obsolete("Use the StandardButtons property to access the cancel button.")]
        bool ShowCancel { get; set; }

        /// <summary>
        /// Checkbox state for the verification checkbox
        /// </summary>
        bool CheckboxChecked { get; set; }

        /// <summary>
        /// Verification checkbox text
        /// </summary>
        string CheckboxText { get; set; }

        /// <summary>
        /// Can the window be closed while in progress bar mode? 
        /// (Using the ProgressBar and State properties, invoke a progress bar indication.)
        /// </summary>
        bool Cancelable { get; set; }

        /// <summary>
        /// Gets or sets the caption text that is displayed in the content area of the dialog box. 
        /// </summary>
        string Caption { get; set; }

        /// <summary>
        /// Gets or sets the standard icon to use next to the instruction text in the TaskDialog. 
        /// </summary>
        PromptStandardIcon MainIcon { get; set; }

        /// <summary>
        /// Gets or sets the instructional text that is displayed in the TaskDialog. 
        /// </summary>
        string Instruction { get; set; }

        /// <summary>
        /// Gets or sets the content text that is displayed in the TaskDialog. 
        /// This content is displayed inside the main content area and is 
        /// emphasized due to the font characteristics and the highlighted area 
        /// that is underneath the text the user sees. 
        /// </summary>
        string Content { get; set; }

        /// <summary>
        /// Gets or sets the content text that is displayed when the user clicks 
        /// on the expandable button in the TaskDialog. 
        /// This is sometimes hidden until the user takes action to display it. 
        /// </summary>
        string ExpandedContent { get; set; }

        /// <summary>
        /// Gets or sets the behavior of the expandable mode. 
        /// </summary>
        PromptExpandoMode ExpandoMode { get; set; }

        /// <summary>
        ///  Gets or sets the text for the expandable button in the dialog box 
        ///  when the expandable content is visible.
        /// </summary>
        string ExpandedControlText { get; set; }

        /// <summary>
        ///  Gets or sets the text for the expandable button in the dialog 
        ///  box when the expandable content is not visible.
        /// </summary>
        string CollapsedControlText { get; set; }

        /// <summary>
        /// Gets or sets a string array representing the custom command buttons in the TaskDialog. 
        /// Or sets whether to use rendering for command links
        /// </summary>
        PromptButtonCollection Buttons { get; set; }

        /// <summary>
        /// Gets or sets a value indicating if command links should be 
        /// used instead of push buttons for custom button rendering.
        /// </summary>
        bool UseCommandLinks { get; set; }
        
        /// <summary>
        /// Gets or sets a value indicating whether the dialog is minimizable.
        /// </summary>
        bool Minimizable { get; set; }

        /// <summary>
        /// Gets or sets whether the dialog shows the verification checkbox. 
        /// </summary>
        bool ShowCheckbox { get; set; }

        /// <summary>
        /// Gets or sets a integer constant representing the standard dialog buttons 
        /// that the TaskDialog will show. 
        /// These buttons are those that are predefined in the native code and are 
        /// shown in the standard way using common phrases. 
        /// </summary>
        PromptStandardButtons StandardButtons { get; set; }

        /// <summary>
        /// Gets or sets the text string used for the footer area of the dialog box. 
        /// This usually shows up at the bottom of the dialog box with a different 
        /// background color, and provides extra information to the user. 
        /// </summary>
        string FooterText { get; set; }

        /// <summary>
        /// Gets or sets a numeric constant representing the standard icons 
        /// in the TaskDialog footer. 
        /// </summary>
        PromptStandardIcon FooterIcon { get; set; }

        /// <summary>
        /// Takes a raw function pointer. If it comes from Marshal.GetFunctionPointerForDelegate,
        /// keep the delegate referenced while the prompt can still call it, or the garbage
        /// collector may reclaim it.
        /// </summary>
        void SetHyperlinkCallback(IntPtr method);

        /// <summary>
        /// Each overload adds one trailing argument to the one before it. The IWin32Window owner
        /// appears from the fifth overload on.
        /// </summary>
        PromptResult Show();
        PromptResult Show(string instruction);
        PromptResult Show(string instruction, string caption);
        PromptResult Show(string instruction, string caption, PromptStandardButtons buttons);
        PromptResult Show(string instruction, string caption, PromptStandardButtons buttons, PromptStandardIcon icon);
        PromptResult Show(string instruction, string caption, PromptStandardButtons buttons, PromptStandardIcon icon, IWin32Window owner);
        PromptResult Show(string instruction, string caption, PromptStandardButtons buttons, PromptStandardIcon icon, IWin32Window owner, PromptDefaultStandardButton def);
        PromptResult Show(string instruction, string caption, PromptStandardButtons buttons, PromptStandardIcon icon, IWin32Window owner, PromptDefaultStandardButton def, string details);
        /// <summary>
        /// Same arguments as the previous overload, except that the owner is a raw window handle.
        /// </summary>
        PromptResult Show(string instruction, string caption, PromptStandardButtons buttons, PromptStandardIcon icon, IntPtr owner, PromptDefaultStandardButton def, string details);
        /// <summary>
        /// The only overload that sets the footer icon and footer text.
        /// </summary>
        PromptResult Show(string instruction, string caption, PromptStandardButtons buttons, PromptStandardIcon icon, IntPtr owner, PromptDefaultStandardButton def, string details, PromptStandardIcon footerIcon, string footer);
    }

    /// <summary>
    /// Specifies how the expando state should be stored.
    /// </summary>
    [ComVisible(true)]
    [Guid("A2CEDE13-F495-48ba-820E-C0AAD0482C62")]
    public enum PromptExpandoMode
    {
        /// <summary>
        /// This property is not used.
        /// Old documentation says:
        /// Specifies the point at which the content is collapsed
        /// and hidden in favor of sliding the footer into view.
        /// This has the effect of hiding the content when the
        /// dialog is first shown.
        /// </summary>
        [Obsolete("Hide is not used.",true)]
        Hide,

        /// <summary>
        /// <para>Specifies the point at which</para>
        /// <para>the content is shown whenever the dialog uses this value.</para>
        /// </summary>
        ExpandContent,

        /// <summary>
        /// Specifies the point at which the footer is shown
        /// whenever the dialog uses this value.
        /// </summary>
        ExpandFooter,

        /// <summary>
        /// The expander is clicked to show the content.
        /// </summary>
        Clickable = ExpandContent
    }

    /// <summary>
    /// The values sit on separate bits: Button1 = 0, Button2 = 1 &lt;&lt; 8 = 256, Button3 = 1
    /// &lt;&lt; 9 = 512. Button1 is also the default.
    /// </summary>
    [ComVisible(true)]
    [Guid("3115024F-9ED2-4957-9086-68FDCEA083DE")]
    public enum PromptDefaultStandardButton
    {
        Button1 = 0,
        Button2 = 1 << 8,
        Button3 = 1 << 9,
        Default = Button1,
        First = Button1,
        None = Button1
    }
}
