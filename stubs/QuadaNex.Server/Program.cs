// Tient lieu du serveur du produit (mode multi-poste) : ce n'est pas le code du produit.
// Adresse d'écoute par réglage : --urls http://127.0.0.1:5080 (ou Urls / ASPNETCORE_URLS).

var app = await QuadaNex.Server.ServerApp.BuildAsync(args);
await app.RunAsync();
