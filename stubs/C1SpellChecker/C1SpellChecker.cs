// A plain stand-in for the C1 spell checker (C1.Win.C1SpellChecker), which can't be had here: a
// component with the members the record forms set. It checks no spelling.
using System.ComponentModel;

namespace C1.Win.C1SpellChecker
{
	public enum DialogLanguage { English }

	public class SpellCheckerOptions
	{
		/// <summary>The language of the spell dialog's own texts.</summary>
		public DialogLanguage DialogLanguage { get; set; }
	}

	public class C1SpellChecker : Component, ISupportInitialize
	{
		readonly SpellCheckerOptions _options = new SpellCheckerOptions();

		public C1SpellChecker(IContainer container)
		{
			container.Add(this);
		}

		public SpellCheckerOptions Options
		{
			get { return _options; }
		}

		public void BeginInit() { }

		public void EndInit() { }
	}
}
