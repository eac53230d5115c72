/*
 * A tappable Grid that shows an optional left image, a text label and an optional right image.
 * Each bindable property's change callback pushes its new value into the named child elements img,
 * lbl and imgRight, and nothing reads those values back. OnTapped runs the bound Command with
 * CommandParameter only when CanExecute allows it. IsEnabled follows the command's CanExecute
 * result through a CanExecuteChanged subscription that is moved to the new command whenever
 * Command is replaced. The child elements exist only after InitializeComponent runs in the
 * constructor.
 */
using System;
using System.Windows.Input;
using FFImageLoading.Svg.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TransportMobileClient.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ImageButton : Grid
	{
		static class Defaults
		{
			public static readonly Thickness ImageMargin = new Thickness(7, 0, 0, 0);
			public static readonly Thickness ImageRightMargin = new Thickness(0, 0, 7, 0);
		}

		/// <summary>
		/// The change callback runs only when the value actually changes, so the default null never
		/// reaches img.Source.
		/// </summary>
		public static readonly BindableProperty ImageProperty
			= BindableProperty.Create(
				"Image",
				typeof(ImageSource),
				typeof(ImageButton),
				default(ImageSource),
				BindingMode.TwoWay,
				null,
				(bindable, _, newValue) =>
				{
					ImageButton control = (ImageButton)bindable;
					control.img.Source = (ImageSource)newValue;
				});

		/// <summary>
		/// A default of 7 on the left does not fire the callback, which is why the constructor also
		/// assigns it to img directly.
		/// </summary>
		public static readonly BindableProperty ImageMarginProperty
			= BindableProperty.Create(
				"ImageMargin",
				typeof(Thickness),
				typeof(ImageButton),
				Defaults.ImageMargin,
				BindingMode.TwoWay,
				null,
				(bindable, _, newValue) =>
				{
					ImageButton control = (ImageButton)bindable;
					control.img.Margin = (Thickness)newValue;
				});

		public static readonly BindableProperty ImageRightProperty
			= BindableProperty.Create(
				"ImageRight",
				typeof(ImageSource),
				typeof(ImageButton),
				default(ImageSource),
				BindingMode.TwoWay,
				null,
				(bindable, _, newValue) =>
				{
					ImageButton control = (ImageButton)bindable;
					control.imgRight.Source = (ImageSource)newValue;
				});

		public static readonly BindableProperty IsImageRightVisibleProperty
			= BindableProperty.Create(
				"IsImageRightVisible",
				typeof(bool),
				typeof(ImageButton),
				default(bool),
				BindingMode.TwoWay,
				null,
				(bindable, _, newValue) =>
				{
					ImageButton control = (ImageButton)bindable;
					control.imgRight.IsVisible = (bool)newValue;
				});

		/// <summary>
		/// The value sets only the width of imgRight. The callback does not run for the default 36,
		/// so that width reaches imgRight only when a different value is set.
		/// </summary>
		public static readonly BindableProperty ImageRightSizeProperty
			= BindableProperty.Create(
				"ImageRightSizeProperty",
				typeof(int),
				typeof(ImageButton),
				36,
				BindingMode.TwoWay,
				null,
				(bindable, _, newValue) =>
				{
					ImageButton control = (ImageButton)bindable;
					control.imgRight.WidthRequest = (int)newValue;
				});

		public static readonly BindableProperty TextProperty
		= BindableProperty.Create(
			"Text", typeof(string), typeof(ImageButton), null, BindingMode.TwoWay,
			null, (bindable, _, newValue) =>
			{
				ImageButton control = (ImageButton)bindable;

				control.lbl.Text = (string)newValue;
			});

		public static readonly BindableProperty CommandProperty =
			BindableProperty.Create(
				nameof(Command),
				typeof(ICommand),
				typeof(ImageButton),
				null,
				BindingMode.TwoWay,
				null, OnCommandChanged);

		/// <summary>
		/// There is no change callback here, so changing CommandParameter does not recompute
		/// IsEnabled until the command raises CanExecuteChanged or Command is replaced.
		/// </summary>
		public static readonly BindableProperty CommandParameterProperty =
			BindableProperty.Create(
				nameof(CommandParameter),
				typeof(object),
				typeof(ImageButton),
				null,
				BindingMode.TwoWay);

		public ImageButton()
		{
			InitializeComponent();

			// The bindable default never fires the callback, so it is applied by hand. The right
			// margin has no bindable property and is set only here.
			img.Margin = Defaults.ImageMargin;
			imgRight.Margin = Defaults.ImageRightMargin;
		}

		public ImageSource Image
		{
			get => (ImageSource)GetValue(ImageProperty);
			set => SetValue(ImageProperty, value);
		}

		public Thickness ImageMargin
		{
			get => (Thickness)GetValue(ImageMarginProperty);
			set => SetValue(ImageMarginProperty, value);
		}

		public ImageSource ImageRight
		{
			get => (ImageSource)GetValue(ImageRightProperty);
			set => SetValue(ImageRightProperty, value);
		}

		public bool IsImageRightVisible
		{
			get => (bool)GetValue(IsImageRightVisibleProperty);
			set => SetValue(IsImageRightVisibleProperty, value);
		}

		public int ImageRightSize
		{
			get => (int)GetValue(ImageRightSizeProperty);
			set => SetValue(ImageRightSizeProperty, value);
		}

		public string Text
		{
			get => (string)GetValue(TextProperty);
			set => SetValue(TextProperty, value);
		}

		// command
		static void OnCommandChanged(BindableObject bindable, object oldvalue, object newvalue)
		{
			// The handler is detached from the old command before it is attached to the new one,
			// so a replaced command stops toggling IsEnabled.
			ImageButton source = (ImageButton)bindable;
			var oldCommand = oldvalue as ICommand;
			if (oldCommand != null)
				oldCommand.CanExecuteChanged -= source.OnCanExecuteChanged;

			var newCommand = newvalue as ICommand;
			if (newCommand != null)
				newCommand.CanExecuteChanged += source.OnCanExecuteChanged;

			// Re-evaluating at once makes IsEnabled match the new command immediately; for
			// example, setting Command to null re-enables the control.
			source.OnCanExecuteChanged(newvalue, EventArgs.Empty);
		}

		void OnCanExecuteChanged(object sender, EventArgs e)
		{
			// With no command, ?? true leaves the control enabled.
			IsEnabled = Command?.CanExecute(CommandParameter) ?? true;
		}

		public ICommand Command
		{
			get => (ICommand)GetValue(CommandProperty);
			set => SetValue(CommandProperty, value);
		}
		void OnTapped(object sender, EventArgs e)
		{
			if (Command == null) return;

			// CanExecute is checked again at tap time with the current CommandParameter, which may
			// differ from the one IsEnabled was computed with.
			if (Command.CanExecute(CommandParameter))
				Command.Execute(CommandParameter);
		}

		public object CommandParameter
		{
			get => GetValue(CommandParameterProperty);
			set => SetValue(CommandParameterProperty, value);
		}
	}
}
