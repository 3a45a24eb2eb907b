/*
 * Attribute subclasses that treat their constructor argument as a key into
 * Resources.ResourceManager, giving localized description, category and display-name text.
 */
using System;

namespace VALRELIO.Studio.VSExtension.Designer.MetadataProject
{
	[global::System.AttributeUsage(global::System.AttributeTargets.All)]
	internal sealed class SRDescriptionAttribute : global::System.ComponentModel.DescriptionAttribute
	{
		public SRDescriptionAttribute(string description) : base(description) {}
		public override string Description {
			// Looked up on each read, so missing keys yield whatever GetString returns.
			get { return Resources.ResourceManager.GetString(this.DescriptionValue); }
        }
	}

	[global::System.AttributeUsage(global::System.AttributeTargets.All)]
	internal sealed class SRCategoryAttribute : global::System.ComponentModel.CategoryAttribute
	{
		public SRCategoryAttribute(string category) : base(category) {}
		/// <summary>
		/// CategoryAttribute calls this hook to localize the key passed to the constructor.
		/// </summary>
		protected override string GetLocalizedString(string value)
		{
			return Resources.ResourceManager.GetString(value);
		}
	}

	/// <summary>
	/// Only for classes, properties and fields, once per member, and not inherited.
	/// </summary>
	[global::System.AttributeUsage(global::System.AttributeTargets.Class | global::System.AttributeTargets.Property | global::System.AttributeTargets.Field, Inherited=false, AllowMultiple=false)]
	internal sealed class SRDisplayNameAttribute : global::System.ComponentModel.DisplayNameAttribute
	{
		private string name;
		public SRDisplayNameAttribute(string name) {
			this.name = name;
		}
		public override string DisplayName {
			get {
				// The key is kept privately and resolved on every read.
				return Resources.ResourceManager.GetString(this.name);
			}
        }
	}
}
