/*
 * Frames byte payloads for a serial link and parses received bytes back into payloads. A frame is
 * STX, the escaped payload, an escaped check byte, then ETX. Bytes 0x00 to 0x03 and ESC never
 * appear raw inside a frame. addData runs received bytes through a three-state machine. It raises
 * PacketReceived for each payload whose check passes and NonePacketReceived for bytes that arrived
 * outside any frame.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.IO;

namespace ObveRo.COM {
    public class PacketEventArgs : EventArgs {
        public byte[] data;

        /// <summary>
        /// Copies the first len bytes, so a handler keeps its data even though the source buffer is
        /// reused.
        /// </summary>
        public static PacketEventArgs create(byte[] data, int len) {
            PacketEventArgs args = new PacketEventArgs();
            args.data = new byte[len];
            Buffer.BlockCopy(data, 0, args.data, 0, len);
            return args;
        }
    }

    public class Packet {

        public event EventHandler<PacketEventArgs> PacketReceived;
        public event EventHandler<PacketEventArgs> NonePacketReceived;
        /// <summary>
        /// Gathers bytes seen outside a frame until the stream fills to its capacity or the addData
        /// call ends.
        /// </summary>
        private MemoryStream nonPacketStream = new MemoryStream(1024);

        public static int MAX_PACKET_BUFFER = 1024;
        public static byte STX = 0x02;
        public static byte ETX = 0x03;
        public static byte ESC = 0x23;
        public static byte DLE = 0x40;
        public static byte DEFAULT_CRC = 0xFF;

        private byte[] buffer = new byte[MAX_PACKET_BUFFER];
        private int pos = 0;

        enum PacketState {
            PS_STX = 0,
            PS_DATA,
            PS_ESC,
        }
        private PacketState packetState = PacketState.PS_STX;

        public Packet() { }

        public void initPacket() {
            packetState = PacketState.PS_STX;
            pos = 0;
        }

        public void addData(byte[] data, int len) {

            for (int i = 0; i < len; i++) {

                byte ch = data[i];
                
                // STX restarts parsing from any state and discards a partial frame.
                if (ch == STX) {
                    initPacket();
                    packetState = PacketState.PS_DATA;
                    continue;
                }

                switch (packetState) {
                case PacketState.PS_STX: {
                        nonPacketStream.WriteByte(ch);
                        if (nonPacketStream.Length == nonPacketStream.Capacity)
                            fireNonPacketStream();
                    }
                    break;
                case PacketState.PS_DATA: {
                        if (ch == ETX) {
                            if (verifyCRC()) {
                                if (PacketReceived != null) {
                                    // pos - 1 drops the trailing check byte from the payload.
                                    PacketReceived(this, PacketEventArgs.create(buffer, pos - 1));
                                }
                            } else {
                                Debug.WriteLine("CRC error");
                            }
                            initPacket();
                        } else if (ch == ESC) {
                            packetState = PacketState.PS_ESC;
                        } else {
                            // A raw byte below ETX abandons the frame, and the bytes that follow,
                            // up to the next STX, go to the non-packet stream.
                            if (ch < ETX) initPacket();
                            else appendChar(ch);
                        }
                    }
                    break;
                case PacketState.PS_ESC: {
                        // ESC ESC decodes to one ESC. ESC followed by any other byte decodes to
                        // that byte XOR DLE, so 0x42 becomes 0x02.
                        if (ch == ESC) {
                            packetState = PacketState.PS_DATA;
                            appendChar(ch);
                        } else {                          
                            packetState = PacketState.PS_DATA;
                            appendChar((byte)(ch ^ DLE));
                        }
                    }
                    break;
                }
            }

            fireNonPacketStream();
        }

        private void appendChar(byte ch) {
            // An overlong frame is dropped, and parsing goes back to waiting for STX.
            if (pos >= MAX_PACKET_BUFFER) {
                initPacket();
            } else buffer[pos++] = ch;
        }

        /// <summary>
        /// Passes when 0xFF XOR every buffered byte, check byte included, is zero. An empty frame
        /// gives 0xFF and fails.
        /// </summary>
        private bool verifyCRC() {
            byte crc = DEFAULT_CRC;
            for (int i = 0; i < pos; i++) {
                crc ^= buffer[i];
            }
            return crc == 0;
        }

        public static void encode(byte ch, MemoryStream stream) {
            // 0x02 becomes 23 42, 0x23 becomes 23 23, and 0x41 stays 41.
            if (ch <= ETX) {                
                stream.WriteByte(ESC);
                stream.WriteByte((byte)(ch ^ DLE));
            } else if (ch == ESC) {
                stream.WriteByte(ch);
                stream.WriteByte(ch);
            } else {
                stream.WriteByte(ch);
            }
        }

        public static void encode(byte[] buffer, MemoryStream stream) {
            foreach (byte b in buffer) {
                encode(b, stream);
            }
        }

        public static byte[] encodePacket(byte ch) {
            byte[] buffer = new byte[1];
            buffer[0] = ch;
            return encodePacket(buffer);
        }

        public static byte[] encodePacket(byte[] arr) {
            MemoryStream ms = new MemoryStream();
            ms.WriteByte(STX);

            // The check byte makes the XOR of 0xFF, the payload and itself zero. A payload of
            // {0x10} gives 0xEF, framed as 02 10 EF 03.
            byte crc = DEFAULT_CRC;
            foreach (byte b in arr) {
                encode(b, ms);
                crc ^= b;
            }

            encode(crc, ms);
            ms.WriteByte(ETX);
            return ms.ToArray();
        }

        private void fireNonPacketStream() {
            if (nonPacketStream.Length == 0) return;
            if (NonePacketReceived != null) {
                // GetBuffer exposes the backing array, so only Length bytes are copied, and
                // SetLength(0) then empties the stream for reuse.
                NonePacketReceived(this, PacketEventArgs.create(nonPacketStream.GetBuffer(), (int)nonPacketStream.Length));
            }
            nonPacketStream.SetLength(0);
        }
    }
}
