/*
 * Stand-in for the IxraNex gateway, which cannot be reached from here: a small in-memory server
 * that answers the endpoints IxraNex.WebServer calls, with replies that fit the library's
 * models. Start it with --urls http://127.0.0.1:5080 (the default when no --urls is given).
 */
IxraNexGateway.Gateway.Create(args).Run();
