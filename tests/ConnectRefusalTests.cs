using System.Linq;
using Meldevio.Device.Dtm.Messages;
using Xunit;

namespace DtmSuite.Tests
{
    /// <summary>
    /// Connects of the device DTM that must not end connected.
    /// </summary>
    public class ConnectRefusalTests
    {
        [Theory]
        [InlineData("PhE01", "PhE02")]
        [InlineData("PhE03", "PhE03", "--hart", "6")]
        public void A_device_of_another_model_or_revision_is_not_supported(string deviceModel, string dtmModel, params string[] deviceArguments)
        {
            using var chain = new DeviceChain(deviceModel, dtmModel, deviceArguments);

            AssertNotConnected(chain, "Команда HART 0. Ошибка. Устройство не поддерживается.");
        }

        [Fact]
        public void No_device_on_the_line_gives_no_reply()
        {
            using var chain = new DeviceChain(null, "PhE03");

            AssertNotConnected(chain, "Команда HART 0. Ошибка. Нет ответа от устройства.");
        }

        [Fact]
        public void A_corrupt_reply_is_a_wrong_telegram()
        {
            using var chain = new DeviceChain("PhE03", "PhE03", "--corrupt-replies");

            AssertNotConnected(chain, "Команда HART 0. Ошибка. Не удалось разобрать ответ от устройства.");
        }

        private static void AssertNotConnected(DeviceChain chain, string error)
        {
            Assert.False(chain.Send<CheckIsConnectedResponseMessage>(new CheckIsConnectedRequestMessage()).IsConnected);
            // Only error lines are kept: first the failing command, then the general
            // identification failure, and nothing else.
            Assert.Equal(new[] { error, "Не удалось распознать устройство. Подключите подходящее устройство и переподключите DTM." }, chain.LastMessages.Where(message => message.Contains("Ошибка") || message.StartsWith("Не удалось")));
            // No connected event may have been raised at all, not even briefly.
            Assert.DoesNotContain(chain.Window.Events, e => e is UpdateConnectionStatusMessage { IsConnected: true });
        }
    }
}
