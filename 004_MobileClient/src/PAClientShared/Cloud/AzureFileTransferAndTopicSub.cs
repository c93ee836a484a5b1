/*
 * Moves a circle's files and topic messages to and from the cloud server through CloudServer.Send
 * and CloudServer.Call, passing the circle's access on each request. Every path starts with
 * CloudServer.CirclePath(access), with files under /files/ and messages under /topic.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using MessagesPCL;
using PAClientShared;

namespace AzureCommsCommon
{
    /// <summary>
    /// A circle's files and topic messages in the cloud, at CloudServer.Address. The server keeps
    /// what it is given; the engine encrypts it first.
    /// </summary>
    public class AzureFileTransferAndTopicSub : IFileTransfer, ITopicSubscription
    {
        public void PutFile(dtoCircleAccess access, string fileName, byte[] data)
        {
            CloudServer.Send(HttpMethod.Put, FilePath(access, fileName), access, new ByteArrayContent(data));
        }

        public byte[] GetFile(dtoCircleAccess access, string fileName)
        {
            return CloudServer.Send(HttpMethod.Get, FilePath(access, fileName), access, null, true);
        }

        public long Publish(dtoCircleAccess access, byte[] body)
        {
            byte[] answer = CloudServer.Send(HttpMethod.Post, CloudServer.CirclePath(access) + "/topic", access, new ByteArrayContent(body));
            // The server's answer to a publish is text read as a long; text that is not a whole
            // number makes long.Parse throw FormatException.
            return long.Parse(System.Text.Encoding.UTF8.GetString(answer));
        }

        public List<dtoTopicMessage> Receive(dtoCircleAccess access, long afterSequence, int waitSeconds)
        {
            return CloudServer.Call<List<dtoTopicMessage>>(HttpMethod.Get, CloudServer.CirclePath(access) + "/topic?after=" + afterSequence + "&wait=" + waitSeconds, access);
        }

        static string FilePath(dtoCircleAccess access, string fileName)
        {
            // Escaping keeps the whole name in one path segment, so "a b/c.pdf" becomes
            // "a%20b%2Fc.pdf".
            return CloudServer.CirclePath(access) + "/files/" + Uri.EscapeDataString(fileName);
        }
    }
}
