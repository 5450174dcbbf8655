/*
 * Holds the state of one named-pipe client: its stream, StreamString, read thread and last text
 * read. A new instance is not ready and has empty text.
 */
using System;
using System.Threading;
using System.IO.Pipes;

namespace FM220_SDK_service
{
    public class PipeClnt
    {
        public NamedPipeClientStream pipeClient;
        public bool pipeReady;
        public StreamString ss;
        public Thread readThrd;
        public String PipeRead;

        public PipeClnt()
        {
            pipeReady = false;
            PipeRead = "";
        }
    }
}
