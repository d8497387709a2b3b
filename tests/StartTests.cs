/*
 * Tests of logging in, naming, back-end outages and the document server class, each run on a fresh
 * data directory from HostRun.NewData. A second run on the same directory acts as a restart of the
 * game, and a third argument such as "player2" plays as another player. Most tests split the
 * output on the echoed "> show", so shows[0] is the text before the first show.
 */
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using MLab.StandIn;
using Xunit;

public class StartTests
{
    /// <summary>
    /// Two seconds lets the login finish before the state is printed.
    /// </summary>
    const string Start = "wait 2; show";

    [Fact]
    public void LoginCreatesTheProfileOnceAndASecondPlayerGetsItsOwn()
    {
        var data = HostRun.NewData();
        // A first login creates a guest profile with 10 magic. A second run by the same player
        // keeps the same guest name, so the profile is created only once, and another player gets
        // the next number.
        var first = HostRun.LastShow(HostRun.Run(data, Start));
        Assert.Contains("screen: StartScreenUI", first);
        Assert.Contains("names0: Guest_1", first);
        Assert.Contains("magicCount: 10", first);
        Assert.Contains("names0: Guest_1", HostRun.LastShow(HostRun.Run(data, Start)));
        Assert.Contains("names0: Guest_2", HostRun.LastShow(HostRun.Run(data, Start, "player2")));
    }

    [Fact]
    public void NameIsCheckedThenKept()
    {
        var data = HostRun.NewData();
        // The first `type` line gives an empty name, which is refused with [wrongName]; the second
        // name is accepted and closes the popup.
        var output = HostRun.Run(data, "wait 2; click StartScreenUI.StartTraining; show; type UserInvitationPopup.input ; click UserInvitationPopup.OkButton; show; "
            + "type UserInvitationPopup.input Bob; click UserInvitationPopup.OkButton; show");
        var shows = output.Split("> show");
        Assert.Contains("popup: UserInvitationPopup", shows[1]);
        Assert.Contains("[wrongName]", shows[2]);
        Assert.DoesNotContain("UserInvitationPopup", shows[3]);
        Assert.Contains("names0: Bob", HostRun.LastShow(HostRun.Run(data, Start)));

        // Another player typing a name already taken gets [existingName].
        var taken = HostRun.Run(data, "wait 2; click StartScreenUI.StartTraining; type UserInvitationPopup.input Bob; click UserInvitationPopup.OkButton; show", "player2");
        Assert.Contains("[existingName]", HostRun.LastShow(taken));

        // A name the check accepts is the player's display name too, as its case is.
        HostRun.Run(data, "wait 2; click StartScreenUI.StartTraining; type UserInvitationPopup.input bob; click UserInvitationPopup.OkButton", "player3");
        // Reads the stored profile in the data directory, where the accepted name must appear as
        // the display name.
        Assert.Contains("\"DisplayName\": \"bob\"", File.ReadAllText(Path.Combine(data, "playfab.json")));
    }

    [Fact]
    public void UnreachableBackEndShowsConnectionFailedUntilOkFindsItAgain()
    {
        // With the back end off, login shows the failure popup, and OK retries but fails again
        // while it stays off. Once the back end is on, OK retries and the start screen appears
        // with the guest profile.
        var output = HostRun.Run(HostRun.NewData(), "backend off; wait 2; show; click ConnectionFailedPopup.OkButton; wait 2; show; backend on; click ConnectionFailedPopup.OkButton; wait 2; show");
        var shows = output.Split("> show");
        Assert.Contains("popup: ConnectionFailedPopup", shows[1]);
        Assert.Contains("popup: ConnectionFailedPopup", shows[2]);
        Assert.Contains("screen: StartScreenUI", shows[3]);
        Assert.Contains("names0: Guest_1", shows[3]);
    }

    [Fact]
    public void AnOutageAfterARecoveryIsReportedAsTheFirstWas()
    {
        // After a recovery no popup is left open, and a second outage must bring the failure popup
        // back.
        var shows = HostRun.Run(HostRun.NewData(), "backend off; wait 6; backend on; click ConnectionFailedPopup.OkButton; wait 2; show; backend off; wait 30; show").Split("> show");
        Assert.Contains("popup: none", shows[1]);
        Assert.Contains("popup: ConnectionFailedPopup", shows[2]);
    }

    // A finished match's popup, once closed, leaves a later match alone when the back end goes: it pauses there.
    [Fact]
    public void AnOutageInALaterMatchPausesItThere()
    {
        // TutorialDone skips the tutorial. A training match is ended and the next one started from
        // the finished popup, then the back end goes off during it.
        var show = HostRun.LastShow(HostRun.Run(WorldTourTests.Data(WorldTourTests.TutorialDone), "wait 2; click StartScreenUI.StartTraining; wait 8; click GameScreenUI.EndGame; "
            + "click EndGamePopup.FinishGame; wait 31; click GameFinishedPopup.PlayAnotherTraining; wait 8; backend off; wait 6; show"));
        Assert.Contains("screen: GameScreenUI\npopup: ConnectionFailedPopup", show);
        Assert.Contains("state: Paused", show);
    }

    [Fact]
    public void MLabServerAnswersQueriesAndMissingDocumentsAsMLabDoes()
    {
        // The server keeps its documents in a JSON file in a fresh directory, and the second
        // argument is the key every request's apiKey must match.
        var server = new MLabServer(Path.Combine(HostRun.NewData(), "mlab.json"), "key");
        server.Start();
        var http = new HttpClient();
        string url = server.BaseUrl + "db/collections/SKUsers";
        // Asserts the status code and returns the body, using the synchronous HttpClient.Send.
        string Send(HttpMethod method, string path, string body, HttpStatusCode expected)
        {
            var request = new HttpRequestMessage(method, url + path);
            if (body != null)
                request.Content = new StringContent(body, Encoding.UTF8, "application/json");
            var response = http.Send(request);
            Assert.Equal(expected, response.StatusCode);
            return response.Content.ReadAsStringAsync().Result;
        }

        Assert.Equal("{ \"message\" : \"Document not found\"}", Send(HttpMethod.Get, "/a?apiKey=key", null, HttpStatusCode.NotFound));
        Send(HttpMethod.Get, "?apiKey=wrong", null, HttpStatusCode.Unauthorized);
        // Without u=true, an update of a missing document gives 404; with u=true it creates the
        // document, from a $set for "a" and from a whole document for "b" and "c".
        Send(HttpMethod.Put, "/a?apiKey=key", "{\"$set\":{\"playerName\":\"Ann\"}}", HttpStatusCode.NotFound);
        Send(HttpMethod.Put, "/a?u=true&apiKey=key", "{\"$set\":{\"playerName\":\"Ann\",\"score\":3}}", HttpStatusCode.OK);
        Send(HttpMethod.Put, "/b?u=true&apiKey=key", "{\"playerName\":\"Bob\",\"score\":5}", HttpStatusCode.OK);
        Send(HttpMethod.Put, "/c?u=true&apiKey=key", "{\"playerName\":\"Cid\",\"score\":1}", HttpStatusCode.OK);
        // A $set on an existing document changes only that field, so the name stays; spaces are
        // stripped before comparing the JSON.
        Send(HttpMethod.Put, "/a?apiKey=key", "{\"$set\":{\"score\":4}}", HttpStatusCode.OK);
        Assert.Contains("\"playerName\":\"Ann\"", Send(HttpMethod.Get, "/a?apiKey=key", null, HttpStatusCode.OK).Replace(" ", ""));

        // Scores are a=4, b=5 and c=1, so sorting by score descending gives b, a, c. Skipping one
        // and limiting to one leaves a, and the score-only field list leaves the name out.
        string list = Send(HttpMethod.Get, "?s={\"score\":-1}&sk=1&l=1&f={\"score\":1}&apiKey=key", null, HttpStatusCode.OK).Replace(" ", "");
        Assert.Contains("\"_id\":\"a\"", list);
        Assert.DoesNotContain("playerName", list);
        Assert.Contains("\"_id\":\"b\"", Send(HttpMethod.Get, "?q={\"playerName\":\"Bob\"}&apiKey=key", null, HttpStatusCode.OK).Replace(" ", ""));
        // c=true returns the number of documents, three, as plain text.
        Assert.Equal("3", Send(HttpMethod.Get, "?c=true&apiKey=key", null, HttpStatusCode.OK).Trim());
        Send(HttpMethod.Delete, "/b?apiKey=key", null, HttpStatusCode.OK);
        // After the delete, the name query counts no documents.
        Assert.Equal("0", Send(HttpMethod.Get, "?q={\"playerName\":\"Bob\"}&c=true&apiKey=key", null, HttpStatusCode.OK).Trim());
        server.Stop();
    }
}
