// Stands in for DotNetNuke's exception log: the exception goes to the standard error stream;
// and for its registration email, sent through System.Net.Mail as the site's configuration says.
using System;
using System.Configuration;
using System.Net.Configuration;
using System.Net.Mail;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;

namespace DotNetNuke.Services.Exceptions
{
	public class Exceptions
	{
		public static void LogException(Exception exc)
		{
			Console.Error.WriteLine(exc);
		}
	}
}

namespace DotNetNuke.Services.Mail
{
	public enum MessageType
	{
		UserRegistrationPublic,
		UserRegistrationPrivate,
		UserRegistrationVerified
	}

	public class Mail
	{
		/// <summary>Mails a new user that the registration is made: "" when sent, else the error.</summary>
		public static string SendMail(UserInfo user, MessageType type, PortalSettings settings)
		{
			try
			{
				MailMessage mail = new MailMessage();
				mail.To.Add(user.Email);
				mail.Subject = settings.PortalName + " registration";
				mail.Body = "You are registered at " + settings.PortalName + " with the user name " + user.Username + ".\r\n";
				if (type == MessageType.UserRegistrationPrivate)
					mail.Body += "Your account waits for an administrator's approval.\r\n";
				else if (type == MessageType.UserRegistrationVerified)
					mail.Body += "Your account waits for you to verify this email address.\r\n";
				// Mono's SmtpClient takes the host from the configuration but not the delivery method.
				SmtpClient smtp = new SmtpClient();
				SmtpSection config = (SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp");
				if (config != null && config.DeliveryMethod == SmtpDeliveryMethod.SpecifiedPickupDirectory)
				{
					smtp.DeliveryMethod = config.DeliveryMethod;
					smtp.PickupDirectoryLocation = config.SpecifiedPickupDirectory.PickupDirectoryLocation;
				}
				smtp.Send(mail);
				return "";
			}
			catch (Exception exc)
			{
				return exc.Message;
			}
		}
	}
}
