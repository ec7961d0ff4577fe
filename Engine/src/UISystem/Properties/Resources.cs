/*
 * Serves bitmaps from the assembly's "UISystem.Properties.Resources" resource set through static
 * accessors. Each GetBitmap method reads through the ResourceManager property, which creates its
 * manager on first use. Each one also passes the Culture value, so setting Culture before a call
 * changes which localized resource is looked up.
 */
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Resources;
using System.Runtime.CompilerServices;

namespace UISystem.Properties
{
	[DebuggerNonUserCode, GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
	internal class Resources
	{
		/// <summary>
		/// Stays null until the ResourceManager getter first runs; it is cached from then on.
		/// </summary>
		private static ResourceManager resourceMan;

		/// <summary>
		/// Null unless Culture is set, and a null culture makes lookups use the current UI culture.
		/// </summary>
		private static CultureInfo resourceCulture;

		internal Resources()
		{
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		internal static ResourceManager ResourceManager
		{
			get
			{
				// Builds the manager only on first access, so later calls return the same
				// instance.
				if (RuntimeHelpers.ReferenceEquals(Properties.Resources.resourceMan, null))
				{
					// Lookups are resolved against the assembly that contains this class.
					ResourceManager resourceManager = new ResourceManager("UISystem.Properties.Resources", typeof(Properties.Resources).Assembly);
					Properties.Resources.resourceMan = resourceManager;
				}
				return Properties.Resources.resourceMan;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		internal static CultureInfo Culture
		{
			get
			{
				return Properties.Resources.resourceCulture;
			}
			set
			{
				Properties.Resources.resourceCulture = value;
			}
		}

		/// <summary>
		/// The resource name is the result of StringHelpers.DecodeBase64Unicode on the literal.
		/// GetObject returns null for a missing name, and the cast passes that null through. An
		/// object that is not a Bitmap throws InvalidCastException.
		/// </summary>
		internal static Bitmap GetBitmapOne()
		{
			return (Bitmap)Properties.Resources.ResourceManager.GetObject(StringHelpers.DecodeBase64Unicode("QgB1AHQAdABvAG4A"), Properties.Resources.resourceCulture);
		}

		/// <summary>
		/// Follows the same lookup and cast rules as GetBitmapOne, with a different encoded name.
		/// </summary>
		internal static Bitmap GetBitmapTwo()
		{
			return (Bitmap)Properties.Resources.ResourceManager.GetObject(StringHelpers.DecodeBase64Unicode("QwBoAGUAYwBrAEIAbwB4AA=="), Properties.Resources.resourceCulture);
		}

		internal static Bitmap GetBitmapThree()
		{
			return (Bitmap)Properties.Resources.ResourceManager.GetObject(StringHelpers.DecodeBase64Unicode("QwBvAG0AYgBvAEIAbwB4AA=="), Properties.Resources.resourceCulture);
		}

		internal static Bitmap GetBitmapFour()
		{
			return (Bitmap)Properties.Resources.ResourceManager.GetObject(StringHelpers.DecodeBase64Unicode("QwBvAG4AdAByAG8AbAA="), Properties.Resources.resourceCulture);
		}

		internal static Bitmap GetBitmapFive()
		{
			return (Bitmap)Properties.Resources.ResourceManager.GetObject(StringHelpers.DecodeBase64Unicode("RQBkAGkAdABCAG8AeAA="), Properties.Resources.resourceCulture);
		}

		internal static Bitmap GetBitmapSix()
		{
			return (Bitmap)Properties.Resources.ResourceManager.GetObject(StringHelpers.DecodeBase64Unicode("TABpAHMAdABCAG8AeAA="), Properties.Resources.resourceCulture);
		}

		internal static Bitmap GetBitmapSeven()
		{
			return (Bitmap)Properties.Resources.ResourceManager.GetObject(StringHelpers.DecodeBase64Unicode("UwBjAHIAbwBsAGwAQgBhAHIA"), Properties.Resources.resourceCulture);
		}

		internal static Bitmap GetBitmapEight()
		{
			return (Bitmap)Properties.Resources.ResourceManager.GetObject(StringHelpers.DecodeBase64Unicode("VABhAGIAQwBvAG4AdAByAG8AbAA="), Properties.Resources.resourceCulture);
		}

		internal static Bitmap GetBitmapNine()
		{
			return (Bitmap)Properties.Resources.ResourceManager.GetObject(StringHelpers.DecodeBase64Unicode("VABlAHgAdABCAG8AeAA="), Properties.Resources.resourceCulture);
		}

		/// <summary>
		/// Like the other accessors, this decodes its name again on every call, and nothing is
		/// cached per bitmap.
		/// </summary>
		internal static Bitmap GetBitmapTen()
		{
			return (Bitmap)Properties.Resources.ResourceManager.GetObject(StringHelpers.DecodeBase64Unicode("VgBpAGQAZQBvAEIAbwB4AA=="), Properties.Resources.resourceCulture);
		}
	}
}
