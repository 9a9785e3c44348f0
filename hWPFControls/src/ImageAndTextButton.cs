/*
 * Two WPF buttons whose content is built in code: ImageAndTextButton lays a 24-pixel image and a
 * text side by side, ImageButton shows the image alone. Each exposes its parts as dependency
 * properties, and the inner controls bind to them with the button itself as source, so setting
 * Image or Text later updates what is shown without rebuilding the content.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace hWPFControls
{
	/// <summary>
	/// A button showing an image beside a text (the pages' OK, Save, Undo, Next... buttons).
	/// </summary>
	public class ImageAndTextButton : Button
	{
		/// <summary>
		/// Image defaults to null and Text to an empty string, so a new button shows an empty panel
		/// until they are set.
		/// </summary>
		public static readonly DependencyProperty ImageProperty = DependencyProperty.Register ("Image", typeof (ImageSource), typeof (ImageAndTextButton), new PropertyMetadata (null));
		public static readonly DependencyProperty TextProperty = DependencyProperty.Register ("Text", typeof (string), typeof (ImageAndTextButton), new PropertyMetadata (string.Empty));

		public ImageSource Image { get { return (ImageSource)GetValue (ImageProperty); } set { SetValue (ImageProperty, value); } }
		public string Text { get { return (string)GetValue (TextProperty); } set { SetValue (TextProperty, value); } }

		public ImageAndTextButton ()
		{
			var vImage = new System.Windows.Controls.Image { Width = 24, Height = 24, Margin = new Thickness (2) };
			vImage.SetBinding (System.Windows.Controls.Image.SourceProperty, new System.Windows.Data.Binding ("Image") { Source = this });
			var vText = new TextBlock { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness (2) };
			vText.SetBinding (TextBlock.TextProperty, new System.Windows.Data.Binding ("Text") { Source = this });
			var vPanel = new StackPanel { Orientation = Orientation.Horizontal };
			vPanel.Children.Add (vImage);
			vPanel.Children.Add (vText);
			// Assigning Content from outside replaces this panel and drops both bindings.
			Content = vPanel;
		}
	}

	/// <summary>
	/// A button showing only an image.
	/// </summary>
	public class ImageButton : Button
	{
		public static readonly DependencyProperty ImageProperty = DependencyProperty.Register ("Image", typeof (ImageSource), typeof (ImageButton), new PropertyMetadata (null));

		public ImageSource Image { get { return (ImageSource)GetValue (ImageProperty); } set { SetValue (ImageProperty, value); } }

		public ImageButton ()
		{
			// Unlike the text button, this image has no margin.
			var vImage = new System.Windows.Controls.Image { Width = 24, Height = 24 };
			vImage.SetBinding (System.Windows.Controls.Image.SourceProperty, new System.Windows.Data.Binding ("Image") { Source = this });
			Content = vImage;
		}
	}
}
