/*
 * Named-pipe binding with security turned off and large limits: messages and buffers up to
 * 2,000,000,000 bytes, unlimited string and array content, no receive timeout and a 15-minute send
 * timeout.
 */
using System;
using System.ServiceModel;
using System.Xml;

namespace DalveVan.UI.Common
{
    public class StrongNetNamedPipeBinding:NetNamedPipeBinding
    {
        public StrongNetNamedPipeBinding()
            : base(NetNamedPipeSecurityMode.None)
        {
            XmlDictionaryReaderQuotas reader = new XmlDictionaryReaderQuotas()
            {
                MaxDepth = 64,
                MaxStringContentLength = int.MaxValue,
                MaxArrayLength = int.MaxValue,
                MaxBytesPerRead = 4096,
                MaxNameTableCharCount = 16384
            };

            // TimeSpan.MaxValue keeps idle sessions open with no receive timeout.
            this.ReceiveTimeout = TimeSpan.MaxValue;
            this.SendTimeout = new TimeSpan(0, 15, 0);
            this.MaxBufferPoolSize = 2000000000;
            this.MaxConnections = 100000;
            this.MaxReceivedMessageSize = 2000000000;
            // In buffered transfer mode WCF requires MaxBufferSize to equal
            // MaxReceivedMessageSize, so change both together.
            this.MaxBufferSize = 2000000000;
            this.ReaderQuotas = reader;
        }
    }
}
