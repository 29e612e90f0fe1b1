/*
 * Checks both chain-walking extensions against one fixed three-level exception chain, expecting
 * outer, middle and inner in that order.
 */
using System;
using PDA.UtilFunctions;
using Xunit;

namespace UpdateTools.Tests
{
    public class ExceptionExtensionsTests
    {
        private static readonly Exception Chain =
            new InvalidOperationException("outer", new ArgumentException("middle", new TimeoutException("inner")));

        [Fact]
        public void WalkExceptionMessagesGivesEveryMessageOfTheChainOneALine()
        {
            Assert.Equal(new[] { "outer", "middle", "inner" },
                Chain.WalkExceptionMessages().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries));
        }

        [Fact]
        public void WalkExceptionsNamesTypeAndMessageOfEveryExceptionInOrder()
        {
            string text = Chain.WalkExceptions();

            int outer = text.IndexOf("System.InvalidOperationException: outer");
            int middle = text.IndexOf("System.ArgumentException: middle");
            int inner = text.IndexOf("System.TimeoutException: inner");
            // IndexOf gives -1 for a missing entry, so this one condition fails on any absent or
            // misordered exception; the full text becomes the failure message.
            Assert.True(outer >= 0 && outer < middle && middle < inner, text);
        }
    }
}
