// Stand-in Kactus application server: dotnet run --project stubs/KNmCaconServer -- PORT
// serves on 127.0.0.1:PORT until Enter or end of input.
using System;
using KNmCaconServer;

Servidor servidor = new Servidor(int.Parse(args[0]), Console.Out);
servidor.Iniciar();
Console.WriteLine("KNmCaconServer escuchando en net.tcp://127.0.0.1:" + servidor.Puerto + "/IKNmCaconWCF");
Console.ReadLine();
servidor.Detener();
