/*
 * Exercises the process-wide ApplicationManager: guarded command execution, Init keeping its first
 * platform, Start showing the application list through a given handler, and errors reaching the
 * message box. The tests belong to the "Core" collection, so they share CoreFixture's single
 * initialisation and do not run at the same time as the other core tests.
 */
using System;
using MobileClient.Core;
using MobileClient.Core.Controllers;
using Xunit;

namespace Records.Tests
{
    [Collection("Core")]
    public class CoreTests
    {
        private readonly CoreFixture _fixture;

        public CoreTests(CoreFixture fixture)
        {
            _fixture = fixture;
        }

        // The screens pass ElementAtOrDefault's null for a position past the list's end; such a
        // command must not run.
        [Fact]
        public void ExecuteIfPossibleRunsOnlyWhenTheCommandCanExecute()
        {
            var handler = new RecordingActionHandler();
            ApplicationManager.Start(handler);
            var list = ApplicationManager.ApplicationList;

            // Neither null nor a value that is not an application passes CanExecute, so no edit
            // screen may have been shown.
            Assert.False(list.EditApplicationCommand.ExecuteIfPossible(null));
            Assert.False(list.StartApplicationCommand.ExecuteIfPossible("not an application"));
            Assert.Null(handler.Shown<ApplicationEditController>());

            // Adding needs no parameter, so it runs. It shows an edit controller whose Application
            // is null, meaning a new entry.
            Assert.True(list.AddApplicationCommand.ExecuteIfPossible());
            Assert.Null(handler.Shown<ApplicationEditController>().Application);
        }

        [Fact]
        public void InitKeepsTheFirstManagersAndStartShowsThroughItsHandler()
        {
            // A second Init with a new platform must leave the OS manager from the fixture's first
            // Init in place.
            ApplicationManager.Init(new TestPlatformFactory(), new RecordingActionHandler());
            Assert.Same(_fixture.Platform.OSManager, ApplicationManager.OSManager);

            var handler = new RecordingActionHandler();
            ApplicationManager.Start(handler);

            // Start shows the application list through the handler it receives and makes that
            // handler the list's ActionHandler.
            Assert.Same(ApplicationManager.ApplicationList, handler.Shown<ApplicationListController>());
            Assert.Same(handler, ApplicationManager.ApplicationList.ActionHandler);
        }

        [Fact]
        public void AnExceptionReachesTheMessageBoxWithItsText()
        {
            ServiceLocator.ErrorService.ShowException(new InvalidOperationException("The disk is full."));
            // The message for an AggregateException is the inner exception's text, as the second
            // assertion requires.
            ApplicationManager.Current.ErrorService.ShowException(new AggregateException(new TimeoutException("The server did not answer.")));

            Assert.Contains("The disk is full.", RecordingMessageBox.Messages);
            Assert.Contains("The server did not answer.", RecordingMessageBox.Messages);
        }
    }
}
