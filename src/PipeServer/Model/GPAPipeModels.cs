/*
 * Declares generic request and response envelopes keyed by a Guid and mapped to lowercase JSON
 * names. They are nested inside GPAPipeModels together with the message-type enum.
 */
using Newtonsoft.Json;
using System;

namespace ValleVia.PipeServer.Model
{
    public class GPAPipeModels
    {
        public GPAPipeModels()
        {
        }

        public enum PipeMessageType
        {
            Json,
            Text
        }

        public class GPAPipeRequest<T>
        {
            /// <summary>
            /// A fresh Guid is assigned on construction. When deserializing, an id present in the
            /// JSON replaces it.
            /// </summary>
            [JsonProperty("id")]
            public Guid Id { get; set; } = Guid.NewGuid();

            [JsonProperty("type")]
            public PipeMessageType Type { get; set; }

            [JsonProperty("data")]
            public T? Data { get; set; }
        }

        public class GPAPipeResponse<T>
        {

            [JsonProperty("id")]
            public Guid Id { get; set; }

            [JsonProperty("success")]
            public bool Success { get; set; }

            [JsonProperty("error")]
            public string? Error { get; set; }

            [JsonProperty("data")]
            public T? Data { get; set; }
        }
    }
}
