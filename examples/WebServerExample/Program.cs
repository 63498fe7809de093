// Transcribes one file through the gateway at the URL given as the first argument, printing the
// progress and then the transcript. Usage: WebServerExample <gateway-url> [token] [file-uniqid]
using System;
using IxraNex.WebServer;
using IxraNex.WebServer.Helper;

if (args.Length == 0)
{
    Console.Error.WriteLine("usage: WebServerExample <gateway-url> [token] [file-uniqid]");
    return 2;
}
GoConfig.cnDomain = args[0].TrimEnd('/') + "/app/ixranex/v2/{0}";
AIAudioToTextProcess.InitArea(true);
HttpHelper.SetDefualtUserAgent("WebServerExample", "1.0");

var token = args.Length > 1 ? args[1] : "example-token";
var process = new AIAudioToTextProcess("WebServerExample", "Example meeting", token, "en");
process.ProgressCallBack += progress => Console.WriteLine($"progress: {progress}%");
var item = await process.AiAudioToText(args.Length > 2 ? args[2] : "example-file", 60);
Console.WriteLine(item.content);
return 0;
