// Stand-in for the translation portal and the QR payment generator: see Portal.cs.
PortalServer.Portal.Build(args).Run();
