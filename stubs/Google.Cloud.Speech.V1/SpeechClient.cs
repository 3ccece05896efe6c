// Stand-in for Google.Cloud.Speech.V1 (a cloud speech recognizer that can't be had here; no served
// package recognises Romanian speech). It takes the config and the audio and recognises nothing:
// its response stream ends, with no result, once the writes are complete.
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Google.Protobuf;

namespace Google.Cloud.Speech.V1
{
    public class SpeechClient
    {
        public static SpeechClient Create()
        {
            return new SpeechClient();
        }

        public StreamingRecognizeStream StreamingRecognize()
        {
            return new StreamingRecognizeStream();
        }
    }

    public class StreamingRecognizeStream
    {
        private readonly TaskCompletionSource<bool> writesComplete = new TaskCompletionSource<bool>();

        public ResponseStream ResponseStream { get; }

        public StreamingRecognizeStream()
        {
            ResponseStream = new ResponseStream(writesComplete.Task);
        }

        public Task WriteAsync(StreamingRecognizeRequest request)
        {
            return Task.CompletedTask;
        }

        public Task WriteCompleteAsync()
        {
            writesComplete.TrySetResult(false);
            return Task.CompletedTask;
        }
    }

    public class ResponseStream
    {
        private readonly Task<bool> end;

        public ResponseStream(Task<bool> end)
        {
            this.end = end;
        }

        public StreamingRecognizeResponse Current { get; }

        /// <summary>
        /// Waits for the writes to complete, then reports the end of the stream.
        /// </summary>
        public Task<bool> MoveNext(CancellationToken cancellationToken)
        {
            return end;
        }
    }

    public class StreamingRecognizeRequest
    {
        public StreamingRecognitionConfig StreamingConfig { get; set; }
        public ByteString AudioContent { get; set; }
    }

    public class StreamingRecognitionConfig
    {
        public RecognitionConfig Config { get; set; }
        public bool InterimResults { get; set; }
    }

    public class RecognitionConfig
    {
        public static class Types
        {
            public enum AudioEncoding
            {
                Linear16
            }
        }

        public Types.AudioEncoding Encoding { get; set; }
        public int SampleRateHertz { get; set; }
        public string LanguageCode { get; set; }
    }

    public class StreamingRecognizeResponse
    {
        public List<StreamingRecognitionResult> Results { get; } = new List<StreamingRecognitionResult>();
    }

    public class StreamingRecognitionResult
    {
        public List<SpeechRecognitionAlternative> Alternatives { get; } = new List<SpeechRecognitionAlternative>();
    }

    public class SpeechRecognitionAlternative
    {
        public string Transcript { get; set; }
    }
}
