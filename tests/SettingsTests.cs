/*
 * Checks that the download and auto-update option forms write accepted values into the settings
 * file and keep the earlier value when a typed one is refused. It then checks that Options.init
 * reads those stored values back.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace NorlaVan.Tests
{
	public class SettingsTests : ProgramTest
	{
		/// <summary>
		/// Returns the raw text between the first opening tag and the first closing tag of the
		/// element in the settings file, and name.Length + 2 skips the '&lt;', the name and the
		/// '&gt;'. For example, '&lt;auto-update&gt;' does not match '&lt;auto-update-minutes&gt;'
		/// because the '&gt;' must follow the name directly. A missing element makes Substring
		/// throw.
		/// </summary>
		static string Element(string name)
		{
			string s = File.ReadAllText(settings_file);
			int start = s.IndexOf("<" + name + ">") + name.Length + 2;
			return s.Substring(start, s.IndexOf("</" + name + ">") - start);
		}

		[Fact]
		public void DownloadOptionsAreStoredAndRefusedValuesKeepTheEarlierOne()
		{
			Settings();
			AlvaLin main = StartMain();
			using (new Driver().When<OptionsDownloadForm>(f =>
			{
				Field<TextBox>(f, "tbMaxIssues").Text = "7";
				Field<TextBox>(f, "tbMaxAtOnce").Text = "abc";
				// Both "abc" and "0" are refused, so the value 5 written by Settings stays.
				Field<TextBox>(f, "tbMaxAtOnce").Text = "0";
				Menu(f, "menuItem1");
			}))
				Menu(main, "menuOptionsDownload");

			Assert.Equal(new object[] { "7", "5" }, new object[] { Element("max-issues-to-store"), Element("max-issues-at-once") });
			// The in-memory values are overwritten first, so the check can only pass if
			// Options.init reads them back from the file.
			Options.max_issues_to_store = Options.max_issues_at_once = 1;
			Options.init();
			Assert.Equal(new object[] { 7, 5 }, new object[] { Options.max_issues_to_store, Options.max_issues_at_once });
		}

		[Fact]
		public void AutoUpdateOptionsAreStoredAndRefusedValuesKeepTheEarlierOne()
		{
			Settings();
			AlvaLin main = StartMain();
			using (new Driver().When<OptionsAutoUpdate>(f =>
			{
				// Each click flips the value that Settings wrote: auto-update goes from 0 to 1 and
				// allow-automatic-gprs from 1 to 0.
				Raise(Field<CheckBox>(f, "chAutoUpdate"), "OnClick", EventArgs.Empty);
				Field<TextBox>(f, "tbAutoUpdate").Text = "45";
				// "3" is refused, so 45, typed just before it, is the value kept.
				Field<TextBox>(f, "tbAutoUpdate").Text = "3";
				Raise(Field<CheckBox>(f, "chAllowGPRS"), "OnClick", EventArgs.Empty);
				Menu(f, "menuItem1");
			}))
				Menu(main, "menuOptionsAutoUpdate");

			Assert.Equal(new object[] { "1", "45", "0" },
				new object[] { Element("auto-update"), Element("auto-update-minutes"), Element("allow-automatic-gprs") });
			// These are set opposite to the stored values, so only a real read by Options.init
			// makes the assertion pass.
			Options.auto_update = Options.allow_automatic_GPRS = true;
			Options.auto_update_minutes = 5;
			Options.init();
			Assert.Equal(new object[] { true, 45, false },
				new object[] { Options.auto_update, Options.auto_update_minutes, Options.allow_automatic_GPRS });
		}
	}
}
