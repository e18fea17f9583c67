/*
 * Console test harness that runs, in order: the hex and database-value conversion extensions, a
 * VIKI_HEADER_EX byte round trip, an asynchronous and a synchronous UDP echo test, a singleton
 * accessor, and CodeTimer timings of Marshal.SizeOf and of VikiMaker and VikiParser packing a list
 * of VikiBuffer. Because each test method is marked [Conditional("DEBUG")], calls to them are
 * removed in builds without DEBUG, and Main then does nothing. Both UDP tests block on console
 * keys until X or Q is pressed.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Quarolia.Communication.Data;
using Quarolia.Communication.Net;
using Quarolia.LogWriter;
using Quarolia.Threading.Performance;
using Quarolia.Extensions;
using System.Diagnostics;
using Quarolia.ConfigManager;
using Quarolia.Utilities;
using Quarolia.TestCodes;


namespace Quarolia
{
    class ProgramInQuarolia
    {
        private static CodeTimer.TimedOp r;

        [Conditional("DEBUG")] 
        public static void Main()
        {
            TestConvertExtensions();
            TestVikiPackage();
            TestUdpSocket();
            TestUdpSocketSync();
            TestSingletonDemo();
            TestVikiPackageArray();
        }

        [Conditional("DEBUG")]
        static void TestConvertExtensions() 
        {
            var hex = "11";

            var byteValue = hex.ToByteFromHexString();

            var shortValue = hex.ToShortFromHexString();

            var intValue = hex.ToIntFromHexString();

            // A string boxed as object is used to exercise ToDbDouble.
            object dbv = "111.1";

            var dbDouble = dbv.ToDbDouble();
        }

        [Conditional("DEBUG")] 
        static void TestVikiPackage() 
        {
            var vh = new VIKI_HEADER_EX();
            // The buffer matches the struct size and holds 0, 1, 2 and so on, so after the round
            // trip each byte's position can be seen.
            var buff = new byte[Marshal.SizeOf(vh)];
            for (int i = 0; i < buff.Length; i++)
			{
			    buff[i]=(byte)i;
			}

            vh.ConvertFrom(buff);
            // The out parameter replaces buff with a new array holding the struct's bytes.
            vh.ConvertTo(out buff);
        }

        [Conditional("DEBUG")]
        static void TestUdpSocket()
        {
            var demo = new TestUdpSocket();
            demo.Start();

            while (true)
            {
                Console.WriteLine("\nMonitoing UDP... function key: X->Quit,C->Clear data");
                ConsoleKeyInfo k = Console.ReadKey();

                // Q works as well as X. S, which the prompt does not list, starts a send burst.
                if (k.Key == ConsoleKey.Q || k.Key == ConsoleKey.X)
                    break;
                else if (k.Key == ConsoleKey.C)
                {
                    demo.ClearSubtotoal();
                }
                else if (k.Key == ConsoleKey.S)
                {
                    // One task sends 1000 packets of 80 bytes. Each packet is filled with n cast
                    // to byte, so packet 300 holds the value 44 in every byte.
                    Task[] tasks = new Task[1];
                    for (int i = 0; i < tasks.Length; i++)
                    {
                        tasks[i] = new Task(() =>
                        {
                            for (int n = 0; n < 1000; n++)
                            {
                                byte[] data = new byte[80];
                                for (int j = 0; j < data.Length; j++)
                                {
                                    data[j] = (byte)n;
                                }
                                demo.Send(data, data.Length);
                                // Sleep(0) gives up the rest of the time slice between sends.
                                Thread.Sleep(0);
                            }
                        });
                    }

                    foreach (Task task in tasks)
                    {
                        task.Start();
                    }

                    bool allCompleted = false;
                    // Spins on the console thread, checking IsCompleted, until every task has
                    // finished.
                    while (!allCompleted)
                    {
                        allCompleted = true;
                        foreach (Task task in tasks)
                        {
                            if (!task.IsCompleted)
                                allCompleted = false;
                        }
                    }
                }

                // The "#,###" format prints 12345 as "12,345" and prints nothing for 0.
                Console.WriteLine(@"
 Recv Packs = {0:#,###},	 Send Packs/RequestSend={1:#,###}/{2:#,###}", demo.Udp.TotalPacksByRecv, demo.Udp.TotalPacksBySend, demo.Udp.TotalPacksRequestSend);
            }

            Console.WriteLine("\nPress any to EXIT program...");
            Console.ReadKey();
        }

        [Conditional("DEBUG")]
        static void TestUdpSocketSync()
        {
            var udp = new TestUdpSocketSync();
            udp.Start();

            while (true)
            {
                Console.WriteLine("\nMonitoing UDP... function key: X->Quit,C->Clear data");
                ConsoleKeyInfo k = Console.ReadKey();

                // Every key press, including the quit key, first sends the current time as ASCII
                // text before the key is checked.
                var buff = System.Text.Encoding.ASCII.GetBytes(DateTime.Now.ToString());
                udp.SendToSelf(buff);
                 

                //帮助GC快速回放资源，节约内存
                if (k.Key == ConsoleKey.Q || k.Key == ConsoleKey.X) break;
                else  if (k.Key == ConsoleKey.C)
                {
                    udp.ClearSubtotal();
                    // Forces a full generation-2 collection after the counters are cleared.
                    GC.Collect(2, GCCollectionMode.Forced);
                }

                Console.WriteLine(@"
TotalPacksByRecv = {0:#,###},	 TotalBytesBySend={1:#,###}", udp.Udp.TotalPacksByRecv, udp.Udp.TotalPacksBySend);
            }

           
            Console.WriteLine("\nPress any to EXIT program...");
            Console.ReadKey();
        }

        [Conditional("DEBUG")]
        static void TestSingletonDemo()
        {
            // Takes the shared instance and also constructs a separate TestSingleton directly.
            var instance = Singleton<TestSingleton>.Instance;
            var test = new TestSingleton();
        }
        
        [Conditional("DEBUG")]
        static void TestVikiPackageArray()
        {
            
            Console.WriteLine("Press any to continue...");
            Console.ReadKey();
            Console.WriteLine("Running...");
            VikiBuffer objVikiBuff = new VikiBuffer();
            VIKI_HEADER_EX objHeader = new VIKI_HEADER_EX(); 

            // Each timing runs its delegate 1,000,000 times.
            CodeTimer.Time("Marshal.SizeOf(object,=)", 1000000, delegate
            {
                Marshal.SizeOf(objVikiBuff);
            });

            CodeTimer.Time("Marshal.SizeOf(typeof...)", 1000000, delegate
            {
                Marshal.SizeOf(typeof(VikiBuffer));
            });

            CodeTimer.Time("Marshal.SizeOf(object)", 1000000, delegate
            {
                Marshal.SizeOf(objVikiBuff);
            });

            // The loop is bounded by Capacity, so exactly three buffers are added.
            List<VikiBuffer> buffArray = new List<VikiBuffer>(3);
            for (int i = 0; i < buffArray.Capacity; i++)
            {
                buffArray.Add(new VikiBuffer());
            }

            objHeader = new VIKI_HEADER_EX();
            // The initial 10-byte array is replaced by the output of Make.
            var messageBuff = new byte[10];
            CodeTimer.Time("序列化", 500000, delegate
            {
                // messageBuff is replaced on every iteration, and only the result of the last run is
                // kept.
                messageBuff = VikiMaker.Make<VikiBuffer>(VikiMessageTypeConst.CodeSet_ControlMessage, VikiAppTypeConst.zendetoMessageGenerator, (byte)VikiMessageCommandCodeConst.SymbolOFF, buffArray);
            });

            
            byte[] bufferData = new byte[Marshal.SizeOf(objHeader)];
            for (int i = 0; i < bufferData.Length; i++)
            {
                bufferData[i] = (byte)i;
            }


            // The serialized message is overwritten with 0, 1, 2 and so on, so parsing is timed on
            // that pattern rather than on Make's output.
            for (int i = 0; i < messageBuff.Length; i++)
            {
                messageBuff[i] = (byte)i;
            }

            CodeTimer.Time("反序列化", 500000, delegate
            {
                // A new list is created on every run, and objHeader is passed by ref, so each
                // parse can overwrite it.
                List<VikiBuffer> parsedArray = new List<VikiBuffer>();
                VikiParser.Parse<VikiBuffer>(ref objHeader, ref parsedArray, messageBuff, 0, messageBuff.Length);
            });

            Console.WriteLine("Press any to EXIT...");
            Console.ReadKey();
        }
    }
}
