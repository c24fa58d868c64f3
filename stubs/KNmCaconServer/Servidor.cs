// Stand-in for the Kactus application server's host: a small net.tcp listener (.NET Message
// Framing, duplex mode, binary session encoding, SecurityMode.None) that hands each call of
// ServiceReference.IKNmCaconWCF to the Servicio of its connection.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Xml;
using KNmCaconBD.ServiceReference;

namespace KNmCaconServer
{
    public class Servidor
    {
        const string Ns = "http://kactus";
        static readonly Dictionary<string, MethodInfo> Operaciones = typeof(IKNmCaconWCF).GetMethods()
            .ToDictionary(m => m.GetCustomAttribute<OperationContractAttribute>().Action);

        public readonly Dictionary<string, List<object[]>> Tablas = new Dictionary<string, List<object[]>>();
        public readonly Dictionary<string, object> Parametros = new Dictionary<string, object>();
        public readonly TextWriter Log;
        public int Puerto { get; private set; }
        readonly List<TcpClient> conexiones = new List<TcpClient>();
        TcpListener listener;

        public Servidor(int puerto, TextWriter log)
        {
            Puerto = puerto;
            Log = log;
        }

        public void Iniciar()
        {
            TcpListener escucha = listener = new TcpListener(IPAddress.Loopback, Puerto);
            escucha.Start();
            Puerto = ((IPEndPoint)escucha.LocalEndpoint).Port;
            new Thread(() =>
            {
                try { while (true) Atender(escucha.AcceptTcpClient()); }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
        }

        public void Detener()
        {
            listener.Stop();
            lock (conexiones)
                foreach (TcpClient cliente in conexiones)
                    cliente.Close();
        }

        void Atender(TcpClient cliente)
        {
            lock (conexiones) conexiones.Add(cliente);
            new Thread(() =>
            {
                try { Sesion(cliente.GetStream()); }
                catch (Exception) { }
                finally
                {
                    cliente.Close();
                    lock (conexiones) conexiones.Remove(cliente);
                }
            }) { IsBackground = true }.Start();
        }

        void Sesion(NetworkStream red)
        {
            MessageEncoder encoder = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory().CreateSessionEncoder();
            BufferManager buffers = BufferManager.CreateBufferManager(0, int.MaxValue);
            BinaryReader entrada = new BinaryReader(red);
            Servicio servicio = new Servicio(this);

            // Preamble records are read past without checking version, mode, via or encoding, so
            // any endpoint address and encoding are accepted, whereas a WCF net.tcp host answers a
            // via it does not serve with a fault record.
            for (int registro = entrada.ReadByte(); registro != 0x0C; registro = entrada.ReadByte())
                entrada.ReadBytes(registro == 0x02 ? LeerEntero(entrada) : registro == 0x00 ? 2 : 1);
            red.WriteByte(0x0B);

            while (entrada.ReadByte() == 0x06)
            {
                int largo = LeerEntero(entrada);
                byte[] buffer = buffers.TakeBuffer(largo);
                red.ReadExactly(buffer, 0, largo);
                Message pedido = encoder.ReadMessage(new ArraySegment<byte>(buffer, 0, largo), buffers);
                ArraySegment<byte> respuesta = encoder.WriteMessage(Responder(servicio, pedido, encoder.MessageVersion), int.MaxValue, buffers);
                red.WriteByte(0x06);
                for (int resto = respuesta.Count; ; resto >>= 7)
                {
                    if (resto < 0x80) { red.WriteByte((byte)resto); break; }
                    red.WriteByte((byte)(resto | 0x80));
                }
                red.Write(respuesta.Array, respuesta.Offset, respuesta.Count);
            }
            red.WriteByte(0x07);
        }

        static int LeerEntero(BinaryReader entrada)
        {
            int valor = 0;
            for (int corrimiento = 0; ; corrimiento += 7)
            {
                int b = entrada.ReadByte();
                valor |= (b & 0x7F) << corrimiento;
                if (b < 0x80) return valor;
            }
        }

        Message Responder(Servicio servicio, Message pedido, MessageVersion version)
        {
            Message respuesta;
            try
            {
                // An action that is not in the contract throws KeyNotFoundException here and goes
                // back as a Receiver fault carrying that message, whereas WCF answers such a
                // message with an ActionNotSupported fault.
                MethodInfo operacion = Operaciones[pedido.Headers.Action];
                Log.WriteLine(operacion.Name + " " + servicio.Usuario);
                if (operacion.Name != "ProgramLogin" && servicio.Usuario == null)
                    throw new InvalidOperationException("La sesión no ha ingresado: falta ProgramLogin");

                ParameterInfo[] parametros = operacion.GetParameters();
                Type[] conocidos = operacion.GetCustomAttributes<ServiceKnownTypeAttribute>().Select(a => a.Type).ToArray();
                Func<Type, string, DataContractSerializer> serializador = (tipo, nombre) =>
                    new DataContractSerializer(tipo.IsByRef ? tipo.GetElementType() : tipo, nombre, Ns, conocidos);
                object[] valores = new object[parametros.Length];
                XmlDictionaryReader lector = pedido.GetReaderAtBodyContents();
                lector.ReadStartElement(operacion.Name, Ns);
                foreach (ParameterInfo p in parametros.Where(p => !p.IsOut))
                    valores[p.Position] = serializador(p.ParameterType, p.Name).ReadObject(lector);

                object resultado;
                lock (Tablas) resultado = operacion.Invoke(servicio, valores);
                respuesta = Message.CreateMessage(version, operacion.GetCustomAttribute<OperationContractAttribute>().ReplyAction, new Cuerpo(w =>
                {
                    w.WriteStartElement(operacion.Name + "Response", Ns);
                    if (operacion.ReturnType != typeof(void))
                        serializador(operacion.ReturnType, operacion.Name + "Result").WriteObject(w, resultado);
                    foreach (ParameterInfo p in parametros.Where(p => p.ParameterType.IsByRef))
                        serializador(p.ParameterType, p.Name).WriteObject(w, valores[p.Position]);
                    w.WriteEndElement();
                }));
            }
            catch (Exception ex)
            {
                string mensaje = (ex is TargetInvocationException ? ex.InnerException : ex).Message;
                respuesta = Message.CreateMessage(version, new FaultCode("Receiver"), mensaje, "http://www.w3.org/2005/08/addressing/soap/fault");
            }
            respuesta.Headers.RelatesTo = pedido.Headers.MessageId;
            return respuesta;
        }

        class Cuerpo : BodyWriter
        {
            readonly Action<XmlDictionaryWriter> escribir;

            public Cuerpo(Action<XmlDictionaryWriter> escribir) : base(true) { this.escribir = escribir; }

            protected override void OnWriteBodyContents(XmlDictionaryWriter writer) { escribir(writer); }
        }
    }
}
