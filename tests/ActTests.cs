/*
 * Drives the card commands on one search result and checks their effects in the console recording
 * and the local database. The dial, message and WhatsApp commands show up only as recorded open
 * lines. The phone-update command reads its answer from standard input, so each test sets
 * Console.In before executing it.
 */
using System;
using System.IO;
using System.Linq;
using Xamarin.Forms;
using Xunit;
using Welritec.SCMS.Apps.Database;
using Welritec.SCMS.Apps.Model;
using static Welritec.SCMS.Tests.PhoneFixture;

namespace Welritec.SCMS.Tests
{
    [Collection("phone")]
    public class ActTests
    {
        /// <summary>
        /// Opens a new DatabaseContext so the row read is what is stored, not the object the view
        /// model holds. Single throws if the id is missing.
        /// </summary>
        static VoterInfo Stored(long id)
        {
            using (var db = Database())
                return db.Voters.Single(v => v.Id == id);
        }

        [Fact]
        public void CardCommandsOpenThePhoneAndSaveTheVoter()
        {
            var page = SearchTests.Search(SignIn("03001110004"), "3520100000011");
            var result = SearchTests.Result(page);
            var voter = result.VoterList.Single();
            // Output(mark) below then holds only what the three commands write.
            var mark = Mark;

            result.DialCommand.Execute(voter);
            result.MessageCommand.Execute(voter);
            result.WhatsAppMessageCommand.Execute(voter);
            Assert.Contains("[open] tel:03001234567\n[open] sms:03001234567\n[open] whatsapp://send/?phone=03001234567", Output(mark).Replace("\r", ""));

            Console.SetIn(new StringReader("03217654321\n"));
            result.UpdatePhoneCommand.Execute(voter);
            // The update finishes in the background, so P is polled rather than read right after
            // Execute. UB is then expected to hold the signed-in mobile.
            WaitFor(() => Stored(voter.Id).P == "03217654321");
            Assert.Equal("03001110004", Stored(voter.Id).UB);
            Assert.True(Stored(voter.Id).TS > 1000);

            result.PartyAffiliationProCommand.Execute(result.VoterList[0]);
            using (var unitOfWork = new UnitOfWork())
                Assert.Equal(voter.Id, unitOfWork.VotersInfoRepository.GetForUpSync(new BlockCode { BId = 101 }).Result.Single().Id);
            result.PartyAffiliationAgainstCommand.Execute(result.VoterList[0]);
            Assert.Equal(PartyAffiliations.Against, Stored(voter.Id).PA);

            // In the first templated cell, the PA value Against is expected to colour the first of
            // its two frames #e53935 and leave the second white.
            var list = Descendants(page).OfType<ListView>().Single();
            var frames = Descendants(((ViewCell)list.TemplatedItems[0]).View).OfType<Frame>().ToList();
            Assert.Equal(new[] { Color.FromHex("#e53935"), Color.White }, frames.Select(f => f.BackgroundColor));
        }

        [Fact]
        public void AnEmptyAnswerToThePhonePromptChangesNothing()
        {
            var result = SearchTests.Result(SearchTests.Search(SignIn("03001110004"), "3520100000011"));
            var before = Stored(3520100000011);

            Console.SetIn(new StringReader("\n"));
            result.UpdatePhoneCommand.Execute(result.VoterList[0]);

            var after = Stored(3520100000011);
            Assert.Equal((before.P, before.TS, before.UB), (after.P, after.TS, after.UB));
        }
    }
}
