// Stand-in for the application server that KNmPsupe reaches, which can't be had here: a console
// program that answers the net.tcp protocol (.NET Message Framing, duplex session, binary session
// encoding) for the IAppServerService contract of src/. No WCF service host is served for .NET 10,
// so it reads and writes the framing itself and uses the WCF client package's encoder and
// DataContractSerializer for the messages; Servicio does the operations.
using System;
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
using System.Xml.Linq;
using KNmPsupeBD.ServiceReference;
using Microsoft.Data.Sqlite;

namespace AppServer
{
    /// <summary>
    /// Listener and net.tcp framing of the stand-in server; each connection is one session with its
    /// own Servicio, and all sessions share one in-memory SQLite database.
    /// </summary>
    public static class Servidor
    {
        /// <summary>
        /// Namespace of the contract, of its operation wrappers and of their parts.
        /// </summary>
        private const String Espacio = "http://kactus";

        /// <summary>
        /// Serializes the calls, since the sessions share one database connection.
        /// </summary>
        private static readonly Object Cerrojo = new Object();

        public static void Main(String[] args)
        {
            Int32 puerto = Iniciar(Int32.Parse(args[0]), args.Length > 1 ? Int32.Parse(args[1]) : 600);
            Console.WriteLine("Servidor de aplicaciones escuchando en net.tcp://127.0.0.1:" + puerto + "/IAppServerService");
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Listens on 127.0.0.1 at the port (0: any free one) and closes the connections silent for
        /// the inactivity seconds; returns the port bound.
        /// </summary>
        public static Int32 Iniciar(Int32 puerto, Int32 segundos)
        {
            SqliteConnection conexion = new SqliteConnection("Data Source=:memory:");
            conexion.Open();
            new SqliteCommand("CREATE TABLE SALIDAS (PROGRAMA, USUARIO, EMPRESA, FECHA)", conexion).ExecuteNonQuery();
            TcpListener escucha = new TcpListener(IPAddress.Loopback, puerto);
            escucha.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient cliente = escucha.AcceptTcpClient();
                    cliente.ReceiveTimeout = segundos * 1000;
                    cliente.NoDelay = true;
                    new Thread(() => Atender(cliente, new Servicio(conexion))) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
            return ((IPEndPoint)escucha.LocalEndpoint).Port;
        }

        /// <summary>
        /// One session: the preamble, then a reply for each sized envelope, until the end record,
        /// the client's drop or the inactivity time.
        /// </summary>
        private static void Atender(TcpClient cliente, Servicio servicio)
        {
            MessageEncoder codificador = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory().CreateSessionEncoder();
            BufferManager memoria = BufferManager.CreateBufferManager(0, Int32.MaxValue);
            using (cliente)
            {
                try
                {
                    Stream flujo = cliente.GetStream();
                    // Version (2 bytes), mode and encoding (1 byte) and via (sized) records, up to
                    // the preamble end.
                    for (Int32 registro = flujo.ReadByte(); registro != 0x0C; registro = flujo.ReadByte())
                    {
                        if (registro == 0x00) Leer(flujo, 2);
                        else if (registro == 0x01 || registro == 0x03) Leer(flujo, 1);
                        else if (registro == 0x02) Leer(flujo, LeerTamano(flujo));
                        else return;
                    }
                    flujo.WriteByte(0x0B);
                    while (flujo.ReadByte() == 0x06)
                    {
                        Message pedido = codificador.ReadMessage(new ArraySegment<byte>(Leer(flujo, LeerTamano(flujo))), memoria);
                        ArraySegment<byte> respuesta = codificador.WriteMessage(Despachar(servicio, pedido, codificador.MessageVersion), Int32.MaxValue, memoria);
                        flujo.WriteByte(0x06);
                        EscribirTamano(flujo, respuesta.Count);
                        flujo.Write(respuesta.Array, respuesta.Offset, respuesta.Count);
                    }
                    flujo.WriteByte(0x07);
                }
                catch (IOException)
                {
                    // The client dropped the connection, or it was silent for the inactivity time.
                }
            }
        }

        /// <summary>
        /// Calls the contract operation named by the request's Action and builds its reply, or a
        /// fault with the exception's message.
        /// </summary>
        private static Message Despachar(Servicio servicio, Message pedido, MessageVersion version)
        {
            Message respuesta;
            try
            {
                MethodInfo metodo = typeof(IAppServerService).GetMethods().First(m => m.GetCustomAttribute<OperationContractAttribute>().Action == pedido.Headers.Action);
                ParameterInfo[] parametros = metodo.GetParameters();
                Object[] argumentos = new Object[parametros.Length];
                using (XmlDictionaryReader lector = pedido.GetReaderAtBodyContents())
                {
                    lector.ReadStartElement(metodo.Name, Espacio);
                    for (Int32 i = 0; i < parametros.Length; i++)
                        if (!parametros[i].IsOut)
                            argumentos[i] = Serializador(parametros[i].ParameterType, parametros[i].Name).ReadObject(lector);
                }
                Console.WriteLine(metodo.Name + " usuario=" + servicio.Usuario + " empresa=" + servicio.Empresa);
                if (metodo.Name != "ProgramLogin" && servicio.Usuario == null)
                    throw new InvalidOperationException("La sesión no ha ingresado: llame primero a ProgramLogin");
                Object resultado;
                lock (Cerrojo)
                {
                    resultado = metodo.Invoke(servicio, argumentos);
                }
                XDocument cuerpo = new XDocument();
                using (XmlWriter escritor = cuerpo.CreateWriter())
                {
                    escritor.WriteStartElement(metodo.Name + "Response", Espacio);
                    if (metodo.ReturnType != typeof(void))
                        Serializador(metodo.ReturnType, metodo.Name + "Result").WriteObject(escritor, resultado);
                    for (Int32 i = 0; i < parametros.Length; i++)
                        if (parametros[i].ParameterType.IsByRef)
                            Serializador(parametros[i].ParameterType, parametros[i].Name).WriteObject(escritor, argumentos[i]);
                }
                respuesta = Message.CreateMessage(version, metodo.GetCustomAttribute<OperationContractAttribute>().ReplyAction, cuerpo.Root.CreateReader());
            }
            catch (Exception error)
            {
                String razon = (error is TargetInvocationException ? error.InnerException : error).Message;
                respuesta = Message.CreateMessage(version, new FaultCode("Sender"), razon, "http://www.w3.org/2005/08/addressing/soap/fault");
            }
            respuesta.Headers.RelatesTo = pedido.Headers.MessageId;
            return respuesta;
        }

        /// <summary>
        /// The serializer of one part of an operation's message, as the client's channel writes it.
        /// </summary>
        private static DataContractSerializer Serializador(Type tipo, String nombre)
        {
            return new DataContractSerializer(tipo.IsByRef ? tipo.GetElementType() : tipo, nombre, Espacio, new[] { typeof(Object[]) });
        }

        private static byte[] Leer(Stream flujo, Int32 cuantos)
        {
            byte[] datos = new byte[cuantos];
            flujo.ReadExactly(datos, 0, cuantos);
            return datos;
        }

        /// <summary>
        /// A record size: 7 bits a byte, low bits first, the high bit set while more follow.
        /// </summary>
        private static Int32 LeerTamano(Stream flujo)
        {
            Int32 tamano = 0;
            for (Int32 corrimiento = 0; ; corrimiento += 7)
            {
                Int32 octeto = Leer(flujo, 1)[0];
                tamano |= (octeto & 0x7F) << corrimiento;
                if (octeto < 0x80) return tamano;
            }
        }

        private static void EscribirTamano(Stream flujo, Int32 tamano)
        {
            for (; tamano >= 0x80; tamano >>= 7)
                flujo.WriteByte((byte)(tamano | 0x80));
            flujo.WriteByte((byte)tamano);
        }
    }
}
