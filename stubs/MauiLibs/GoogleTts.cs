// Stands in for Google.Cloud.TextToSpeech.V1 (a cloud SDK): no cloud service here, so the voice list is empty.
namespace Google.Cloud.TextToSpeech.V1
{
    public class TextToSpeechClient
    {
        private TextToSpeechClient() { }

        public static TextToSpeechClient Create() => new();

        /// <summary>No service to ask: answers with no voices.</summary>
        public ListVoicesResponse ListVoices(string languageCode) => new();
    }

    public class ListVoicesResponse
    {
        public List<Voice> Voices { get; } = new();
    }

    public class Voice
    {
        public string Name { get; set; }
    }
}
