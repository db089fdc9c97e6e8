/*
 * Tests reading the mailbox through Mail.GetMails, whole and filtered by MailState, on a content
 * copy whose mail.json gains a second, claimed mail. SdkHost.Await turns each callback into a
 * returned response.
 */
using System.IO;
using System.Linq;
using Elrolix.API.Mail;
using Elrolix.Stubs;
using Teldetor.API.Mail;
using Xunit;

namespace Elrolix.Tests
{
    public class MailTests
    {
        [Fact]
        public void MailIsReadWholeOrByState()
        {
            // The sample mail plus a claimed one, so that the state filter has something to leave out.
            var content = Directory.CreateTempSubdirectory("elrolix-content-").FullName;
            foreach (var file in Directory.GetFiles(StandInServer.DefaultContentDir, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(content, Path.GetRelativePath(StandInServer.DefaultContentDir, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            // Strips the closing bracket of the mail.json array and appends a mail with state 1
            // before closing it again, so mail.json must end with ']'; the test expects state 1 to
            // read as MailState.Claimed.
            File.WriteAllText(Path.Combine(content, "mail.json"), File.ReadAllText(Path.Combine(content, "mail.json")).TrimEnd().TrimEnd(']')
                + ", { \"id\": \"2\", \"title\": \"Gift\", \"body\": \"50 gems\", \"read\": \"true\", \"state\": 1 } ]");
            using var host = new SdkHost(contentDir: content);

            var all = SdkHost.Await<MailsResponseData>(cb => Mail.GetMails(cb));
            Assert.True(all.Success, all.Error?.Message);
            // Mails come back in file order.
            Assert.Equal(new[] {"1", "2"}, all.Mails.Select(m => m.Id));
            Assert.Equal("Welcome", all.Mails[0].Title);
            Assert.Equal("Thanks for playing", all.Mails[0].Body);
            Assert.Equal(MailState.Claimed, all.Mails[1].State);

            var claimed = SdkHost.Await<MailsResponseData>(cb => Mail.GetMails(MailState.Claimed, cb));
            Assert.Equal(new[] {"2"}, claimed.Mails.Select(m => m.Id));
            // MailState.None picks only mail 1, the one not claimed.
            var unclaimed = SdkHost.Await<MailsResponseData>(cb => Mail.GetMails(MailState.None, cb));
            Assert.Equal(new[] {"1"}, unclaimed.Mails.Select(m => m.Id));
        }
    }
}
