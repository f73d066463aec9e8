// Stand-in for the MQTTnet 2.x client API, written from its callers (015 MqttNotify):
// factory, options and their builder, credentials, topic filter, message, event args.
// The protocol itself is in MqttClient.cs.
using System;
using System.Text;
using MQTTnet.Client;
using MQTTnet.Protocol;

namespace MQTTnet.Protocol
{
    public enum MqttQualityOfServiceLevel { AtMostOnce = 0, AtLeastOnce = 1, ExactlyOnce = 2 }
}

namespace MQTTnet
{
    public class MqttFactory
    {
        /// <summary>
        /// Returns the concrete MqttClient here, while MQTTnet's factory returns the IMqttClient
        /// interface.
        /// </summary>
        public MqttClient CreateMqttClient() { return new MqttClient(); }
    }

    /// <summary>
    /// Only Payload is kept in this stub; MQTTnet's message also carries Topic,
    /// QualityOfServiceLevel and Retain.
    /// </summary>
    public class MqttApplicationMessage
    {
        public byte[] Payload { get; set; }
    }

    public static class MqttApplicationMessageExtensions
    {
        public static string ConvertPayloadToString(this MqttApplicationMessage message)
        {
            return message?.Payload == null ? null : Encoding.UTF8.GetString(message.Payload);
        }
    }

    public class MqttApplicationMessageReceivedEventArgs : EventArgs
    {
        public MqttApplicationMessageReceivedEventArgs(MqttApplicationMessage message) { ApplicationMessage = message; }
        public MqttApplicationMessage ApplicationMessage { get; }
    }

    public class TopicFilter
    {
        public TopicFilter(string topic, MqttQualityOfServiceLevel qos) { Topic = topic; QualityOfServiceLevel = qos; }
        public string Topic { get; }
        public MqttQualityOfServiceLevel QualityOfServiceLevel { get; }
    }

    public class TopicFilterBuilder
    {
        private string _topic;
        private MqttQualityOfServiceLevel _qos = MqttQualityOfServiceLevel.AtMostOnce;

        public TopicFilterBuilder WithTopic(string topic) { _topic = topic; return this; }
        public TopicFilterBuilder WithAtLeastOnceQoS() { _qos = MqttQualityOfServiceLevel.AtLeastOnce; return this; }

        public TopicFilter Build()
        {
            if (string.IsNullOrEmpty(_topic)) throw new InvalidOperationException("Topic is not set.");
            return new TopicFilter(_topic, _qos);
        }
    }
}

namespace MQTTnet.Client
{
    public interface IMqttClientOptions
    {
        string ClientId { get; }
        bool CleanSession { get; }
        MqttClientCredentials Credentials { get; }
        MqttClientTcpOptions ChannelOptions { get; }
        TimeSpan KeepAlivePeriod { get; }
    }

    public class MqttClientOptions : IMqttClientOptions
    {
        public string ClientId { get; set; } = Guid.NewGuid().ToString("N");
        public bool CleanSession { get; set; } = true;
        public MqttClientCredentials Credentials { get; set; }
        public MqttClientTcpOptions ChannelOptions { get; set; }
        public TimeSpan KeepAlivePeriod { get; set; } = TimeSpan.FromSeconds(15);
    }

    public class MqttClientTcpOptions
    {
        public string Server { get; set; }
        public int? Port { get; set; }   // null: 1883
    }

    public class MqttClientCredentials
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }

    public class MqttClientOptionsBuilder
    {
        private readonly MqttClientOptions _options = new MqttClientOptions();

        public MqttClientOptionsBuilder WithTcpServer(string server, int? port = null)
        {
            _options.ChannelOptions = new MqttClientTcpOptions { Server = server, Port = port };
            return this;
        }

        public MqttClientOptionsBuilder WithClientId(string clientId) { _options.ClientId = clientId; return this; }
        public MqttClientOptionsBuilder WithCleanSession(bool value = true) { _options.CleanSession = value; return this; }
        public MqttClientOptionsBuilder WithKeepAlivePeriod(TimeSpan value) { _options.KeepAlivePeriod = value; return this; }

        public MqttClientOptionsBuilder WithCredentials(string username, string password = null)
        {
            _options.Credentials = new MqttClientCredentials { Username = username, Password = password };
            return this;
        }

        public IMqttClientOptions Build()
        {
            if (_options.ChannelOptions == null) throw new InvalidOperationException("WithTcpServer was not called.");
            return _options;
        }
    }

    public class MqttClientConnectedEventArgs : EventArgs
    {
    }

    public class MqttClientDisconnectedEventArgs : EventArgs
    {
        public MqttClientDisconnectedEventArgs(bool clientWasConnected, Exception exception)
        {
            ClientWasConnected = clientWasConnected;
            Exception = exception;
        }

        public bool ClientWasConnected { get; }
        public Exception Exception { get; }   // why the connection ended; null when the client ended it
    }
}
