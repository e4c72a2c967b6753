/*
 * Provides the puzzle's static helpers: random Bezier tab shapes for piece edges, paths that draw
 * the grid's inner cut lines from those shapes, TripleDES byte encryption, and image loading.
 * CreateBezierParam must run first, and both path builders must get the same piece counts it was
 * given, because they index its lists by those counts. LoadImageFile sends .jpz files through
 * DecryptFile, which unpacks an AES-encrypted, Deflate-compressed image in memory; other files
 * load directly, and any failure returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.IO.Compression;
using System.Windows;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Security.Cryptography;

namespace JigsawPuzzle
{
    static class Utility
    {
        public const double ImageRenderingSize = 1000;
        public const double PuzzleEdgePadding = 20;

        /// <summary>
        /// Fills each list with (h − 1) + (v − 1) shapes of six points each; a shape spans one
        /// piece edge, starting at the origin and ending at (pieceSize, 0) for horizontal edges or
        /// (0, pieceSize) for vertical ones.
        /// </summary>
        public static void CreateBezierParam(int horizontalPieceCount, int verticalPieceCount, 
            double pieceSize, out List<BezierParam> horizontalParamList, out List<BezierParam> verticalParamList)
        {
            horizontalParamList = new List<BezierParam>();
            verticalParamList = new List<BezierParam>();

            // Seeding from the tick count gives a new layout per run; two calls within one tick
            // produce identical lists.
            Random random = new Random(Environment.TickCount);
            Point endPoint, startPoint, controlPoint;

            int horizontalVerticalTotal = horizontalPieceCount - 1 + verticalPieceCount - 1;
            for (int i = 0; i < horizontalVerticalTotal; i++)
            {
                BezierParam dropping = new BezierParam();
                // 1/4 피스크기에 약간의 랜덤숫자를 더해서 돌출의 크기를 만든다.
                double dropLength = pieceSize / 4 + (pieceSize / 10) * (random.NextDouble() - 0.5);
                // With pieceSize 100 the depth is 25 + 10 × (r − 0.5), which lies in [20, 30);
                // this coin flip negates it so the tab bulges to either side of the edge.
                if (random.Next(0, 2) == 1)//int.Next)0<= x< 2)
                    dropLength *= -1;

                controlPoint = new Point((pieceSize / 2) + ((pieceSize / 4) * (random.NextDouble() - 0.5)), dropLength);
                endPoint = new Point((pieceSize * 2 / 3), dropLength * random.NextDouble() * -1);
                startPoint = new Point(0, dropLength);
                // PolyBezierTo reads points in threes as two control points then an end point, so
                // this triple curves to the tab tip at controlPoint and the next triple curves
                // back to (pieceSize, 0); with pieceSize 100 the tip's X lies in [37.5, 62.5).
                dropping.Add(endPoint);
                dropping.Add(startPoint);
                dropping.Add(controlPoint);

                controlPoint = new Point(pieceSize, 0);
                endPoint = new Point(pieceSize, dropLength);
                startPoint = new Point(pieceSize / 3, dropLength * random.NextDouble() * -1);
                dropping.Add(endPoint);
                dropping.Add(startPoint);
                dropping.Add(controlPoint);

                horizontalParamList.Add(dropping);
            }

            for (int i = 0; i < horizontalVerticalTotal; i++)
            {
                BezierParam dropping = new BezierParam();

                double dropLength = pieceSize / 4 + (pieceSize / 10) * (random.NextDouble() - 0.5);
                if (random.Next(0, 2) == 1)
                    dropLength *= -1;

                // Same construction with X and Y swapped, for tabs on vertical edges.
                controlPoint = new Point(dropLength, (pieceSize / 2) + ((pieceSize / 4) * (random.NextDouble() - 0.5)));
                endPoint = new Point(dropLength * random.NextDouble() * -1, pieceSize * 2 / 3);
                startPoint = new Point(dropLength, 0);
                dropping.Add(endPoint);
                dropping.Add(startPoint);
                dropping.Add(controlPoint);

                controlPoint = new Point(0, pieceSize);
                endPoint = new Point(dropLength, pieceSize);
                startPoint = new Point(dropLength * random.NextDouble() * -1, pieceSize / 3);
                dropping.Add(endPoint);
                dropping.Add(startPoint);
                dropping.Add(controlPoint);

                verticalParamList.Add(dropping);
            }
        }
        /// <summary>
        /// Draws the cut line below row `row`, at Y = pieceSize × (row + 1), as one open, unfilled
        /// stroke that chains one shape per column, each shifted right by pieceSize × column.
        /// </summary>
        public static System.Windows.Shapes.Path CreateBackgroundHorizontalPath(int row, 
            double pieceSize, int horizontalPieceCount, int verticalPieceCount, List<BezierParam> horizontalParamList)
        {
            double LinearY = pieceSize * (row + 1);
            System.Windows.Shapes.Path path = new System.Windows.Shapes.Path();

            StreamGeometry streamGeometry = new StreamGeometry();
            using (StreamGeometryContext geometryContext = streamGeometry.Open())
            {
                geometryContext.BeginFigure(new Point(0, LinearY), false, false);

                List<Point> points = new List<Point>();
                for (int i = 0; i < horizontalPieceCount; i++)
                {
                    double linearX = pieceSize * i;
                    // Entries repeat along diagonals so the short list covers the grid: with 4 × 3
                    // pieces the total is 5, and row 0 uses entries 4, 0, 1, 2 while row 1 uses 3,
                    // 4, 0, 1; the modulo wraps indexes that pass the end.
                    int index = (horizontalPieceCount - 1 + verticalPieceCount - 1) + i - row - 1;
                    if (index >= (horizontalPieceCount - 1 + verticalPieceCount - 1))
                        index %= (horizontalPieceCount - 1 + verticalPieceCount - 1);

                    for (int j = 0; j < horizontalParamList[index].paramList.Count; j++)
                        points.Add(new Point(horizontalParamList[index].paramList[j].X + linearX, horizontalParamList[index].paramList[j].Y + LinearY));
                }

                // Each shape ends exactly where the next column's shape begins, so one
                // PolyBezierTo call draws a continuous curve across the full width.
                geometryContext.PolyBezierTo(points, true, true);
            }
            streamGeometry.Freeze();

            path.Data = streamGeometry;
            return path;
        }
        /// <summary>
        /// Vertical counterpart: the cut line right of column col, at X = pieceSize × (col + 1),
        /// stacks one shape per row downward.
        /// </summary>
        public static System.Windows.Shapes.Path CreateBackgroundVerticalPath(int col, 
            double pieceSize, int horizontalPieceCount, int verticalPieceCount, 
            List<BezierParam> verticalParamList)
        {
            double LinearX = pieceSize * (col + 1);
            System.Windows.Shapes.Path path = new System.Windows.Shapes.Path();

            StreamGeometry streamGeometry = new StreamGeometry();
            using (StreamGeometryContext geometryContext = streamGeometry.Open())
            {
                geometryContext.BeginFigure(new Point(LinearX, 0), false, false);

                List<Point> points = new List<Point>();
                for (int i = 0; i < verticalPieceCount; i++)
                {
                    double linearY = pieceSize * i;
                    // No wrap is needed here: for col from 0 to h − 2 and i up to v − 1, col + i
                    // is at most h + v − 3, the last index; col 1 at row 2 uses entry 3.
                    int index = col + i;
                    for (int j = 0; j < verticalParamList[index].paramList.Count; j++)
                        points.Add(new Point(verticalParamList[index].paramList[j].X + LinearX, verticalParamList[index].paramList[j].Y + linearY));
                }
                geometryContext.PolyBezierTo(points, true, true);
            }
            streamGeometry.Freeze();

            path.Data = streamGeometry;
            return path;
        }
        /// <summary>
        /// Encrypts with TripleDES in the provider's default mode and padding, passing the UTF-8
        /// bytes of keyString as both the key and the IV. The string must encode to a key length
        /// TripleDES accepts, and Decryption with the same string reverses the result.
        /// </summary>
        public static byte[] Encryption(string keyString, byte[] data)
        {
            byte[] key = Encoding.UTF8.GetBytes(keyString);

            TripleDESCryptoServiceProvider DES = new TripleDESCryptoServiceProvider();
            MemoryStream stream = new MemoryStream();
            CryptoStream crypStream = new CryptoStream(stream, DES.CreateEncryptor(key, key), CryptoStreamMode.Write);

            crypStream.Write(data, 0, data.Length);
            crypStream.FlushFinalBlock();

            // 암호화된 데이터를 배열에 넣는다.
            byte[] Output = stream.ToArray();

            // 스트림을 닫는다.
            crypStream.Close();
            stream.Close();

            return Output;
        }
        /// <summary>
        /// Reverses Encryption; data not encrypted with the same key string can make
        /// FlushFinalBlock throw a CryptographicException, which reaches the caller.
        /// </summary>
        public static byte[] Decryption(string keyString, byte[] data)
        {
            byte[] key = Encoding.UTF8.GetBytes(keyString);
            TripleDESCryptoServiceProvider DES = new TripleDESCryptoServiceProvider();

            // 메모리 스트림을 초기화한다.
            MemoryStream stream = new MemoryStream();
            CryptoStream crypStream = new CryptoStream(stream, DES.CreateDecryptor(key, key), CryptoStreamMode.Write);

            // 입력된 bytes를 복호화하여 메모리스트림에 기록한다.
            crypStream.Write(data, 0, data.Length);
            crypStream.FlushFinalBlock();

            // 복호화된 bytes 값을 배열에 넣는다.
            byte[] Output = stream.ToArray();

            // 스트림을 닫는다.
            crypStream.Close();
            stream.Close();

            return Output;
        }
        /// <summary>
        /// Returns a frozen image decoded decodePixel pixels wide, with its height scaled to keep
        /// the aspect ratio, or null on any failure, so callers must check for null.
        /// </summary>
        public static ImageSource LoadImageFile(string filename, int decodePixel)
        {
            FileInfo fileInfo = new FileInfo(filename);
            try
            {
                BitmapImage image;
                if (string.Compare(fileInfo.Extension, ".jpz", true) == 0)
                {
                    image = DecryptFile(filename, decodePixel);
                }
                else
                {
                    image = new BitmapImage();

                    image.BeginInit();

                    image.DecodePixelWidth = decodePixel;

                    // new Uri needs an absolute path; a relative one throws UriFormatException,
                    // which the catch below turns into null.
                    image.UriSource = new Uri(filename);
                    image.EndInit();

                    image.Freeze();
                }
                return image;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Expects a file holding a 16-byte IV followed by AES-256-CBC ciphertext with PKCS7
        /// padding over Deflate-compressed image data. It decrypts and decompresses in one
        /// streaming pass into memory, and any exception propagates to the catch in LoadImageFile.
        /// </summary>
        private static BitmapImage DecryptFile(string filename, int decodePixel)
        {
            string keyString = "JPZ_DECRYPTION_KEY_PLACEHOLDER";

            int readCount;
            byte[] buffer = new byte[8192];
            using (FileStream src = new FileStream(filename, FileMode.Open))
            {
                SHA256CryptoServiceProvider sha = new SHA256CryptoServiceProvider();
                // The 256-bit key is the SHA-256 hash of the UTF-8 key string, matching KeySize
                // below.
                byte[] key = sha.ComputeHash(Encoding.UTF8.GetBytes(keyString));

                byte[] iv = new byte[16];
                // Reading the IV advances src, so the CryptoStream below starts at the ciphertext.
                src.Read(iv, 0, 16);

                using (AesManaged aes = new AesManaged())
                {
                    aes.KeySize = 256;
                    aes.BlockSize = 128;
                    aes.Mode = CipherMode.CBC;
                    aes.Padding = PaddingMode.PKCS7;
                    aes.Key = key;
                    aes.IV = iv;

                    using (CryptoStream crypt = new CryptoStream(src, aes.CreateDecryptor(aes.Key, aes.IV), CryptoStreamMode.Read))
                    using (DeflateStream decompressor = new DeflateStream(crypt, CompressionMode.Decompress))
                    {

                        using (MemoryStream dest = new MemoryStream())
                        {
                            while ((readCount = decompressor.Read(buffer, 0, 8192)) > 0)
                            {
                                dest.Write(buffer, 0, readCount);
                            }
                            // Rewind first, because BitmapImage reads StreamSource from its
                            // current position.
                            dest.Seek(0, SeekOrigin.Begin);

                            BitmapImage image = new BitmapImage();

                            image.BeginInit();

                            image.DecodePixelWidth = decodePixel;

                            image.StreamSource = dest;
                            // OnLoad makes EndInit read the whole stream now, so the image stays
                            // valid after the using blocks dispose dest.
                            image.CacheOption = BitmapCacheOption.OnLoad;
                            image.EndInit();

                            image.Freeze();

                            return image;
                        }
                    }
                }
            }
        }        
    }
}
