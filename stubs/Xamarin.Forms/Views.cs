// Stand-in for Xamarin.Forms views: Label/Span/FormattedString, Button, ImageButton, Image and the
// ImageSource family, InputView/Entry/Editor, DatePicker, TimePicker, Switch, ActivityIndicator,
// ProgressBar, BoxView. Visual properties only store values; user actions are methods a test calls
// (Button.SendClicked, Entry.SendCompleted, setting Text / IsToggled / Date as typing would).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public struct CornerRadius
    {
        public CornerRadius(double uniformRadius) : this(uniformRadius, uniformRadius, uniformRadius, uniformRadius) { }
        public CornerRadius(double topLeft, double topRight, double bottomLeft, double bottomRight)
        { TopLeft = topLeft; TopRight = topRight; BottomLeft = bottomLeft; BottomRight = bottomRight; }
        public double TopLeft { get; } public double TopRight { get; } public double BottomLeft { get; } public double BottomRight { get; }
        public static implicit operator CornerRadius(double uniformRadius) => new CornerRadius(uniformRadius);
    }

    [ContentProperty("Text")]
    public class Label : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Of<Label, string>("Text");
        public static readonly BindableProperty TextColorProperty = BindableProperty.Of<Label, Color>("TextColor", Color.Default);
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Of<Label, double>("FontSize", 14d);
        public static readonly BindableProperty FontAttributesProperty = BindableProperty.Of<Label, FontAttributes>("FontAttributes");
        public static readonly BindableProperty FontFamilyProperty = BindableProperty.Of<Label, string>("FontFamily");
        public static readonly BindableProperty HorizontalTextAlignmentProperty = BindableProperty.Of<Label, TextAlignment>("HorizontalTextAlignment");
        public static readonly BindableProperty VerticalTextAlignmentProperty = BindableProperty.Of<Label, TextAlignment>("VerticalTextAlignment");
        public static readonly BindableProperty LineBreakModeProperty = BindableProperty.Of<Label, LineBreakMode>("LineBreakMode", LineBreakMode.WordWrap);
        public static readonly BindableProperty MaxLinesProperty = BindableProperty.Of<Label, int>("MaxLines", -1);
        public static readonly BindableProperty LineHeightProperty = BindableProperty.Of<Label, double>("LineHeight", -1d);
        public static readonly BindableProperty PaddingProperty = BindableProperty.Of<Label, Thickness>("Padding");
        public static readonly BindableProperty TextDecorationsProperty = BindableProperty.Of<Label, TextDecorations>("TextDecorations");
        public static readonly BindableProperty TextTransformProperty = BindableProperty.Of<Label, TextTransform>("TextTransform");
        public static readonly BindableProperty FormattedTextProperty = BindableProperty.Of<Label, FormattedString>("FormattedText", null, BindingMode.OneWay,
            (b, o, n) => { var l = (Label)b; l.RemoveLogical(o as Element); l.AddLogical(n as Element); });

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public TextAlignment HorizontalTextAlignment { get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty); set => SetValue(HorizontalTextAlignmentProperty, value); }
        public TextAlignment VerticalTextAlignment { get => (TextAlignment)GetValue(VerticalTextAlignmentProperty); set => SetValue(VerticalTextAlignmentProperty, value); }
        public LineBreakMode LineBreakMode { get => (LineBreakMode)GetValue(LineBreakModeProperty); set => SetValue(LineBreakModeProperty, value); }
        public int MaxLines { get => (int)GetValue(MaxLinesProperty); set => SetValue(MaxLinesProperty, value); }
        public double LineHeight { get => (double)GetValue(LineHeightProperty); set => SetValue(LineHeightProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public TextDecorations TextDecorations { get => (TextDecorations)GetValue(TextDecorationsProperty); set => SetValue(TextDecorationsProperty, value); }
        public TextTransform TextTransform { get => (TextTransform)GetValue(TextTransformProperty); set => SetValue(TextTransformProperty, value); }
        public FormattedString FormattedText { get => (FormattedString)GetValue(FormattedTextProperty); set => SetValue(FormattedTextProperty, value); }
    }

    [ContentProperty("Spans")]
    public class FormattedString : Element
    {
        public IList<Span> Spans { get; }
        public FormattedString() { Spans = new OwnedCollection<Span>(AddLogical, RemoveLogical); }
        public override string ToString() => string.Concat(System.Linq.Enumerable.Select(Spans, s => s.Text));
        public static implicit operator FormattedString(string text) { var f = new FormattedString(); f.Spans.Add(new Span { Text = text }); return f; }
    }

    [ContentProperty("Text")]
    public class Span : NavigableElement
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Of<Span, string>("Text", "");
        public static readonly BindableProperty TextColorProperty = BindableProperty.Of<Span, Color>("TextColor", Color.Default);
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Of<Span, Color>("BackgroundColor", Color.Default);
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Of<Span, double>("FontSize", 14d);
        public static readonly BindableProperty FontAttributesProperty = BindableProperty.Of<Span, FontAttributes>("FontAttributes");
        public static readonly BindableProperty TextDecorationsProperty = BindableProperty.Of<Span, TextDecorations>("TextDecorations");
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
        public TextDecorations TextDecorations { get => (TextDecorations)GetValue(TextDecorationsProperty); set => SetValue(TextDecorationsProperty, value); }
    }

    public class Button : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Of<Button, string>("Text");
        public static readonly BindableProperty TextColorProperty = BindableProperty.Of<Button, Color>("TextColor", Color.Default);
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Of<Button, double>("FontSize", 14d);
        public static readonly BindableProperty FontAttributesProperty = BindableProperty.Of<Button, FontAttributes>("FontAttributes");
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Of<Button, int>("CornerRadius", -1);
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Of<Button, Color>("BorderColor", Color.Default);
        public static readonly BindableProperty BorderWidthProperty = BindableProperty.Of<Button, double>("BorderWidth", -1d);
        public static readonly BindableProperty PaddingProperty = BindableProperty.Of<Button, Thickness>("Padding");
        public static readonly BindableProperty ImageSourceProperty = BindableProperty.Of<Button, ImageSource>("ImageSource");
        public static readonly BindableProperty TextTransformProperty = BindableProperty.Of<Button, TextTransform>("TextTransform", TextTransform.Default);
        public static readonly BindableProperty CommandProperty = BindableProperty.Of<Button, ICommand>("Command");
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Of<Button, object>("CommandParameter");

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
        public int CornerRadius { get => (int)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public double BorderWidth { get => (double)GetValue(BorderWidthProperty); set => SetValue(BorderWidthProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public ImageSource ImageSource { get => (ImageSource)GetValue(ImageSourceProperty); set => SetValue(ImageSourceProperty, value); }
        public TextTransform TextTransform { get => (TextTransform)GetValue(TextTransformProperty); set => SetValue(TextTransformProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }

        public event EventHandler Clicked, Pressed, Released;

        /// <summary>A tap on the button: Clicked, then the command if it can execute (nothing when disabled or hidden).</summary>
        public void SendClicked()
        {
            // This stub skips a click when the button is hidden and checks Command.CanExecute at
            // click time. In Xamarin.Forms, SendClicked checks only IsEnabled, and a command's
            // CanExecute result is reflected through IsEnabled.
            if (!IsEnabled || !IsVisible) return;
            // Pressed and Released fire on every SendClicked in this stub. In Xamarin.Forms, they
            // come only from the separate SendPressed and SendReleased calls, so a test's handlers
            // for them run here where they would not in the real control.
            Pressed?.Invoke(this, EventArgs.Empty); Released?.Invoke(this, EventArgs.Empty);
            Clicked?.Invoke(this, EventArgs.Empty);
            if (Command != null && Command.CanExecute(CommandParameter)) Command.Execute(CommandParameter);
        }
    }

    public class ImageButton : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Of<ImageButton, ImageSource>("Source");
        public static readonly BindableProperty AspectProperty = BindableProperty.Of<ImageButton, Aspect>("Aspect");
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Of<ImageButton, int>("CornerRadius");
        public static readonly BindableProperty PaddingProperty = BindableProperty.Of<ImageButton, Thickness>("Padding");
        public static readonly BindableProperty CommandProperty = BindableProperty.Of<ImageButton, ICommand>("Command");
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Of<ImageButton, object>("CommandParameter");
        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public Aspect Aspect { get => (Aspect)GetValue(AspectProperty); set => SetValue(AspectProperty, value); }
        public int CornerRadius { get => (int)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public event EventHandler Clicked, Pressed, Released;

        public void SendClicked()
        {
            // As with Button, this stub also skips a click while the view is hidden. In
            // Xamarin.Forms, the enabled check alone decides this.
            if (!IsEnabled || !IsVisible) return;
            // Pressed and Released are raised here on each click, while Xamarin.Forms raises them
            // only from SendPressed and SendReleased.
            Pressed?.Invoke(this, EventArgs.Empty); Released?.Invoke(this, EventArgs.Empty);
            Clicked?.Invoke(this, EventArgs.Empty);
            if (Command != null && Command.CanExecute(CommandParameter)) Command.Execute(CommandParameter);
        }
    }

    public class Image : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Of<Image, ImageSource>("Source");
        public static readonly BindableProperty AspectProperty = BindableProperty.Of<Image, Aspect>("Aspect");
        public static readonly BindableProperty IsAnimationPlayingProperty = BindableProperty.Of<Image, bool>("IsAnimationPlaying");
        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public Aspect Aspect { get => (Aspect)GetValue(AspectProperty); set => SetValue(AspectProperty, value); }
        public bool IsAnimationPlaying { get => (bool)GetValue(IsAnimationPlayingProperty); set => SetValue(IsAnimationPlayingProperty, value); }
        /// <summary>
        /// This is fixed at false in this stub. In Xamarin.Forms, it is true while the Source is
        /// still loading.
        /// </summary>
        public bool IsLoading => false;
    }

    public abstract class ImageSource : Element
    {
        public virtual bool IsEmpty => false;
        public static ImageSource FromFile(string file) => new FileImageSource { File = file };
        public static ImageSource FromUri(Uri uri) => new UriImageSource { Uri = uri };
        public static ImageSource FromStream(Func<Stream> stream) => new StreamImageSource { Stream = t => Task.FromResult(stream()) };
        public static ImageSource FromStream(Func<CancellationToken, Task<Stream>> stream) => new StreamImageSource { Stream = stream };
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static ImageSource FromResource(string resource, Assembly sourceAssembly = null)
        {
            sourceAssembly ??= Assembly.GetCallingAssembly();
            return new StreamImageSource { Stream = t => Task.FromResult(sourceAssembly.GetManifestResourceStream(resource)), ResourceId = resource };
        }
        public static ImageSource FromResource(string resource, Type resolvingType) => FromResource(resource, resolvingType.Assembly);
        internal static ImageSource FromString(string s) =>
            Uri.TryCreate(s, UriKind.Absolute, out var u) && (u.Scheme == "http" || u.Scheme == "https") ? FromUri(u) : FromFile(s);
        public static implicit operator ImageSource(string source) => source == null ? null : FromString(source);
        public static implicit operator ImageSource(Uri uri) => uri == null ? null : FromUri(uri);
        public virtual Task<bool> Cancel() => Task.FromResult(false);
    }

    public class FileImageSource : ImageSource
    {
        public static readonly BindableProperty FileProperty = BindableProperty.Of<FileImageSource, string>("File");
        public string File { get => (string)GetValue(FileProperty); set => SetValue(FileProperty, value); }
        public override bool IsEmpty => string.IsNullOrEmpty(File);
        public static implicit operator FileImageSource(string file) => (FileImageSource)FromFile(file);
        public override string ToString() => "File: " + File;
    }

    public class UriImageSource : ImageSource
    {
        public static readonly BindableProperty UriProperty = BindableProperty.Of<UriImageSource, Uri>("Uri");
        public Uri Uri { get => (Uri)GetValue(UriProperty); set => SetValue(UriProperty, value); }
        public bool CachingEnabled { get; set; } = true;
        public TimeSpan CacheValidity { get; set; } = TimeSpan.FromDays(1);
        public override string ToString() => "Uri: " + Uri;
    }

    public class StreamImageSource : ImageSource
    {
        public static readonly BindableProperty StreamProperty = BindableProperty.Of<StreamImageSource, Func<CancellationToken, Task<Stream>>>("Stream");
        public virtual Func<CancellationToken, Task<Stream>> Stream { get => (Func<CancellationToken, Task<Stream>>)GetValue(StreamProperty); set => SetValue(StreamProperty, value); }
        internal string ResourceId;
        public override bool IsEmpty => Stream == null;
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(string oldTextValue, string newTextValue) { OldTextValue = oldTextValue; NewTextValue = newTextValue; }
        public string OldTextValue { get; } public string NewTextValue { get; }
    }

    public class InputView : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Of<InputView, string>("Text", null, BindingMode.TwoWay,
            (b, o, n) => ((InputView)b).TextDidChange((string)o, (string)n));
        public static readonly BindableProperty PlaceholderProperty = BindableProperty.Of<InputView, string>("Placeholder");
        public static readonly BindableProperty PlaceholderColorProperty = BindableProperty.Of<InputView, Color>("PlaceholderColor", Color.Default);
        public static readonly BindableProperty TextColorProperty = BindableProperty.Of<InputView, Color>("TextColor", Color.Default);
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Of<InputView, double>("FontSize", 14d);
        public static readonly BindableProperty FontAttributesProperty = BindableProperty.Of<InputView, FontAttributes>("FontAttributes");
        public static readonly BindableProperty FontFamilyProperty = BindableProperty.Of<InputView, string>("FontFamily");
        public static readonly BindableProperty KeyboardProperty = BindableProperty.Of<InputView, Keyboard>("Keyboard", Keyboard.Default);
        public static readonly BindableProperty IsReadOnlyProperty = BindableProperty.Of<InputView, bool>("IsReadOnly");
        public static readonly BindableProperty MaxLengthProperty = BindableProperty.Of<InputView, int>("MaxLength", int.MaxValue);
        public static readonly BindableProperty IsSpellCheckEnabledProperty = BindableProperty.Of<InputView, bool>("IsSpellCheckEnabled", true);
        public static readonly BindableProperty TextTransformProperty = BindableProperty.Of<InputView, TextTransform>("TextTransform", TextTransform.Default);

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public string Placeholder { get => (string)GetValue(PlaceholderProperty); set => SetValue(PlaceholderProperty, value); }
        public Color PlaceholderColor { get => (Color)GetValue(PlaceholderColorProperty); set => SetValue(PlaceholderColorProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public Keyboard Keyboard { get => (Keyboard)GetValue(KeyboardProperty); set => SetValue(KeyboardProperty, value); }
        public bool IsReadOnly { get => (bool)GetValue(IsReadOnlyProperty); set => SetValue(IsReadOnlyProperty, value); }
        public int MaxLength { get => (int)GetValue(MaxLengthProperty); set => SetValue(MaxLengthProperty, value); }
        public bool IsSpellCheckEnabled { get => (bool)GetValue(IsSpellCheckEnabledProperty); set => SetValue(IsSpellCheckEnabledProperty, value); }
        public TextTransform TextTransform { get => (TextTransform)GetValue(TextTransformProperty); set => SetValue(TextTransformProperty, value); }

        public event EventHandler<TextChangedEventArgs> TextChanged;
        void TextDidChange(string o, string n) { TextChanged?.Invoke(this, new TextChangedEventArgs(o, n)); OnTextChanged(o, n); }
        protected virtual void OnTextChanged(string oldValue, string newValue) { }
    }

    public class Entry : InputView
    {
        public new static readonly BindableProperty TextProperty = InputView.TextProperty;
        public static readonly BindableProperty IsPasswordProperty = BindableProperty.Of<Entry, bool>("IsPassword");
        public static readonly BindableProperty HorizontalTextAlignmentProperty = BindableProperty.Of<Entry, TextAlignment>("HorizontalTextAlignment");
        public static readonly BindableProperty VerticalTextAlignmentProperty = BindableProperty.Of<Entry, TextAlignment>("VerticalTextAlignment", TextAlignment.Center);
        public static readonly BindableProperty ReturnTypeProperty = BindableProperty.Of<Entry, ReturnType>("ReturnType");
        public static readonly BindableProperty ReturnCommandProperty = BindableProperty.Of<Entry, ICommand>("ReturnCommand");
        public static readonly BindableProperty ReturnCommandParameterProperty = BindableProperty.Of<Entry, object>("ReturnCommandParameter");
        public static readonly BindableProperty ClearButtonVisibilityProperty = BindableProperty.Of<Entry, ClearButtonVisibility>("ClearButtonVisibility");
        public bool IsPassword { get => (bool)GetValue(IsPasswordProperty); set => SetValue(IsPasswordProperty, value); }
        public TextAlignment HorizontalTextAlignment { get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty); set => SetValue(HorizontalTextAlignmentProperty, value); }
        public TextAlignment VerticalTextAlignment { get => (TextAlignment)GetValue(VerticalTextAlignmentProperty); set => SetValue(VerticalTextAlignmentProperty, value); }
        public ReturnType ReturnType { get => (ReturnType)GetValue(ReturnTypeProperty); set => SetValue(ReturnTypeProperty, value); }
        public ICommand ReturnCommand { get => (ICommand)GetValue(ReturnCommandProperty); set => SetValue(ReturnCommandProperty, value); }
        public object ReturnCommandParameter { get => GetValue(ReturnCommandParameterProperty); set => SetValue(ReturnCommandParameterProperty, value); }
        public ClearButtonVisibility ClearButtonVisibility { get => (ClearButtonVisibility)GetValue(ClearButtonVisibilityProperty); set => SetValue(ClearButtonVisibilityProperty, value); }
        public event EventHandler Completed;

        /// <summary>The return key: Completed, then ReturnCommand.</summary>
        public void SendCompleted()
        {
            if (!IsEnabled) return;
            Completed?.Invoke(this, EventArgs.Empty);
            if (ReturnCommand != null && ReturnCommand.CanExecute(ReturnCommandParameter)) ReturnCommand.Execute(ReturnCommandParameter);
        }
    }

    public class Editor : InputView
    {
        public new static readonly BindableProperty TextProperty = InputView.TextProperty;
        public static readonly BindableProperty AutoSizeProperty = BindableProperty.Of<Editor, EditorAutoSizeOption>("AutoSize");
        public EditorAutoSizeOption AutoSize { get => (EditorAutoSizeOption)GetValue(AutoSizeProperty); set => SetValue(AutoSizeProperty, value); }
        public event EventHandler Completed;
        /// <summary>
        /// This stub raises Completed even when the editor is disabled. Xamarin.Forms raises it
        /// only while IsEnabled is true, unlike Entry.SendCompleted just above, which keeps that
        /// check.
        /// </summary>
        public void SendCompleted() => Completed?.Invoke(this, EventArgs.Empty);
    }

    public class DateChangedEventArgs : EventArgs
    {
        public DateChangedEventArgs(DateTime oldDate, DateTime newDate) { OldDate = oldDate; NewDate = newDate; }
        public DateTime OldDate { get; } public DateTime NewDate { get; }
    }

    public class DatePicker : View
    {
        /// <summary>
        /// This stub has no coerce step, so a Date outside MinimumDate..MaximumDate is stored and
        /// reported through DateSelected as given. Xamarin.Forms clamps it into that range and
        /// drops the time of day first.
        /// </summary>
        public static readonly BindableProperty DateProperty = BindableProperty.Create("Date", typeof(DateTime), typeof(DatePicker), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((DatePicker)b).DateSelected?.Invoke(b, new DateChangedEventArgs((DateTime)o, (DateTime)n)),
            defaultValueCreator: b => DateTime.Today);
        public static readonly BindableProperty MinimumDateProperty = BindableProperty.Of<DatePicker, DateTime>("MinimumDate", new DateTime(1900, 1, 1));
        public static readonly BindableProperty MaximumDateProperty = BindableProperty.Of<DatePicker, DateTime>("MaximumDate", new DateTime(2100, 12, 31));
        public static readonly BindableProperty FormatProperty = BindableProperty.Of<DatePicker, string>("Format", "d");
        public static readonly BindableProperty TextColorProperty = BindableProperty.Of<DatePicker, Color>("TextColor", Color.Default);
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Of<DatePicker, double>("FontSize", 14d);
        public static readonly BindableProperty FontAttributesProperty = BindableProperty.Of<DatePicker, FontAttributes>("FontAttributes");
        public DateTime Date { get => (DateTime)GetValue(DateProperty); set => SetValue(DateProperty, value); }
        public DateTime MinimumDate { get => (DateTime)GetValue(MinimumDateProperty); set => SetValue(MinimumDateProperty, value); }
        public DateTime MaximumDate { get => (DateTime)GetValue(MaximumDateProperty); set => SetValue(MaximumDateProperty, value); }
        public string Format { get => (string)GetValue(FormatProperty); set => SetValue(FormatProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
        public event EventHandler<DateChangedEventArgs> DateSelected;
    }

    public class TimePicker : View
    {
        /// <summary>
        /// This stub has no validation, so a negative Time or one of 24 hours or more is stored as
        /// given. Xamarin.Forms rejects such a value with an ArgumentException.
        /// </summary>
        public static readonly BindableProperty TimeProperty = BindableProperty.Of<TimePicker, TimeSpan>("Time", TimeSpan.Zero, BindingMode.TwoWay);
        public static readonly BindableProperty FormatProperty = BindableProperty.Of<TimePicker, string>("Format", "t");
        public static readonly BindableProperty TextColorProperty = BindableProperty.Of<TimePicker, Color>("TextColor", Color.Default);
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Of<TimePicker, double>("FontSize", 14d);
        public TimeSpan Time { get => (TimeSpan)GetValue(TimeProperty); set => SetValue(TimeProperty, value); }
        public string Format { get => (string)GetValue(FormatProperty); set => SetValue(FormatProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
    }

    public class ToggledEventArgs : EventArgs
    {
        public ToggledEventArgs(bool value) { Value = value; }
        public bool Value { get; }
    }

    public class Switch : View
    {
        public static readonly BindableProperty IsToggledProperty = BindableProperty.Of<Switch, bool>("IsToggled", false, BindingMode.TwoWay,
            (b, o, n) => ((Switch)b).Toggled?.Invoke(b, new ToggledEventArgs((bool)n)));
        public static readonly BindableProperty OnColorProperty = BindableProperty.Of<Switch, Color>("OnColor", Color.Default);
        public static readonly BindableProperty ThumbColorProperty = BindableProperty.Of<Switch, Color>("ThumbColor", Color.Default);
        public bool IsToggled { get => (bool)GetValue(IsToggledProperty); set => SetValue(IsToggledProperty, value); }
        public Color OnColor { get => (Color)GetValue(OnColorProperty); set => SetValue(OnColorProperty, value); }
        public Color ThumbColor { get => (Color)GetValue(ThumbColorProperty); set => SetValue(ThumbColorProperty, value); }
        public event EventHandler<ToggledEventArgs> Toggled;
    }

    public class ActivityIndicator : View
    {
        public static readonly BindableProperty IsRunningProperty = BindableProperty.Of<ActivityIndicator, bool>("IsRunning");
        public static readonly BindableProperty ColorProperty = BindableProperty.Of<ActivityIndicator, Color>("Color", Color.Default);
        public bool IsRunning { get => (bool)GetValue(IsRunningProperty); set => SetValue(IsRunningProperty, value); }
        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
    }

    public class ProgressBar : View
    {
        /// <summary>
        /// This stub has no coerce step, so a value such as 1.5 or -0.2 is stored and read back as
        /// given. Xamarin.Forms clamps Progress into the range 0 to 1.
        /// </summary>
        public static readonly BindableProperty ProgressProperty = BindableProperty.Of<ProgressBar, double>("Progress");
        public static readonly BindableProperty ProgressColorProperty = BindableProperty.Of<ProgressBar, Color>("ProgressColor", Color.Default);
        public double Progress { get => (double)GetValue(ProgressProperty); set => SetValue(ProgressProperty, value); }
        public Color ProgressColor { get => (Color)GetValue(ProgressColorProperty); set => SetValue(ProgressColorProperty, value); }
        /// <summary>
        /// Both length and easing are ignored in this stub: Progress jumps straight to the value,
        /// with no clamping, and the task is already finished with true. Xamarin.Forms animates
        /// over length milliseconds and completes later with false unless the animation was
        /// cancelled.
        /// </summary>
        public Task<bool> ProgressTo(double value, uint length, Easing easing) { Progress = value; return Task.FromResult(true); }
    }

    public class BoxView : View
    {
        public static readonly BindableProperty ColorProperty = BindableProperty.Of<BoxView, Color>("Color", Color.Default);
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Of<BoxView, CornerRadius>("CornerRadius");
        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
        public CornerRadius CornerRadius { get => (CornerRadius)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
    }
}
