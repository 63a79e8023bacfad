/*
 * Drives the options services menu through its chain of modal forms to authorize and then
 * deauthorize a City News service. It then checks the result in Options.services, the settings
 * file, the main window's service box and the delivery service's replies. Each Driver step waits
 * for a form of its type in turn, so the order of the When calls must match the order in which the
 * program opens the forms. The using block ends only after the menu's modal loop returns, and
 * disposing the Driver fails the test if a step failed or was never reached.
 */
using System.Collections;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace NorlaVan.Tests
{
	public class ServicesTests : ProgramTest
	{
		[Fact]
		public void RegisteringStoresTheServiceWithItsActivationNumber()
		{
			Settings();
			AlvaLin main = StartMain();
			ArrayList texts = new ArrayList();
			using (new Driver()
				.When<OptionsServicesForm>(f =>
				{
					Key(Field<ListView>(f, "list"), Keys.Return);	// the entry for a new service
					// This close runs only after the Return key's handling has returned, so any
					// forms that handling opens modally are answered by the later steps first.
					f.Close();
				})
				.When<AuthorizationForm>(f =>
				{
					Field<TextBox>(f, "tbUser").Text = "family";
					Field<TextBox>(f, "tbPassword").Text = "papers";
					Menu(f, "menuAuthorize");
					f.Close();
				})
				.When<SelectServiceForm>(f => Menu(f, "menuOK"))	// the first of the two services
				.Answer("OK", texts))
				Menu(main, "menuOptionsServices");

			Assert.Equal("Service 'City News' authorized.", texts[0]);
			Service s = (Service)Options.services[0];
			Assert.Equal(new object[] { 1, "City News", "family", "http://citynews.example" },
				new object[] { Options.services.Count, s.Name, s.User, s.Url });
			// A get-titles request with the stored activation number comes back without an
			// error-code, which shows the service accepted the registration.
			Assert.Null(Post("get-titles", s.ActivationNumber, "").SelectSingleNode("//error-code"));
			Assert.Contains("activation-number=\"" + s.ActivationNumber + "\"", File.ReadAllText(settings_file));
			Assert.Equal("City News", Field<ComboBox>(main, "cbService").Items[0]);
		}

		[Fact]
		public void DeauthorizingUnregistersAndRemovesTheService()
		{
			string activation = Register("City News");
			Settings("City News=" + activation);
			AlvaLin main = StartMain();
			ArrayList texts = new ArrayList();
			using (new Driver()
				.When<OptionsServicesForm>(f =>
				{
					Key(Field<ListView>(f, "list"), Keys.Return);
					f.Close();
				})
				.When<AuthorizationForm>(f =>
				{
					// The item's text is recorded before the click, and the assertion below
					// expects it to read Deauthorize for a service whose settings already hold an
					// activation number.
					texts.Add(Field<MenuItem>(f, "menuAuthorize").Text);
					Menu(f, "menuAuthorize");
					f.Close();
				})
				.Answer("OK", texts))
				Menu(main, "menuOptionsServices");

			Assert.Equal(new object[] { "Deauthorize", "Service 'City News' deauthorized." }, texts.ToArray());
			Assert.Empty(Options.services);
			Assert.DoesNotContain("City News", File.ReadAllText(settings_file));
			// Once the service is deauthorized, the old activation number gets error code 1.
			Assert.Equal("1", Post("get-titles", activation, "").SelectSingleNode("//error-code").InnerText);
		}
	}
}
