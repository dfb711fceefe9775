/*
 * Wraps the upload metadata in one nested object under the "file" key, giving the shape
 * {"file":{"name":…,"digest":…,"content":…}}; all three strings default to empty.
 */
using ValleVia.Constants;
using ValleVia.Enums;
using ValleVia.Extensions;
using Newtonsoft.Json;

namespace ValleVia.API.Request.Normal.Getway;

public class GPAGetwayUploadFileDataReq
{
	[JsonProperty("file")]
	public FileMetadata FileUpload { get; set; } = new();
	
	public class FileMetadata
	{
		[JsonProperty("name")]
		public string FileName { get; set; } = string.Empty;
		
		[JsonProperty("digest")]
		public string FileDigest { get; set; } = string.Empty;
		
		[JsonProperty("content")]
		public string FileContent { get; set; } = string.Empty;
	}
}
