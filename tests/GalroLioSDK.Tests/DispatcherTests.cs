/*
 * Checks the dispatcher's timing. An action added with AddAction does not run when it is added,
 * only on the next frame, and an action queued while that frame runs is run in the same frame. A
 * null action is queued first, and the actions after it still run.
 */
using System.Collections.Generic;
using GalroLio;
using UnityEngine;
using Xunit;

// The SDK's state is static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GalroLio.Tests
{
    public class DispatcherTests
    {
        [Fact]
        public void RepliesRunOnTheNextFrameAndActionsQueuedByThemInTheSameFrame()
        {
            GalroLioSDKDispatcher.CreateGameObject();
            PlayerLoop.RunFrame();
            var ran = new List<string>();

            GalroLioSDKDispatcher.AddAction(null);
            GalroLioSDKDispatcher.AddAction(() =>
            {
                ran.Add("reply");
                GalroLioSDKDispatcher.AddAction(() => ran.Add("queued by the reply"));
            });
            Assert.Empty(ran);

            PlayerLoop.RunFrame();
            Assert.Equal(new[] { "reply", "queued by the reply" }, ran);
        }
    }
}
