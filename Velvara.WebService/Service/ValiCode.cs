/*
 * Produces a five-character verification code, stores it in SiteLoad.Code, and streams it as a
 * small noisy GIF. GenerateCheckCode must run before drawing, because the image shows the stored
 * string. The drawing uses a plain Random for noise lines and dots, while the characters
 * themselves come from a cryptographic generator.
 */
using System;
using System.Text;
using System.Web;
using System.Web.SessionState;
using System.Drawing;

using Velvara.Common;

namespace Velvara.WebService.Service
{
    public class ValiCode
    {
        /// <summary>
        /// Each character takes 4 random bytes; bit 1 of the number picks a digit or a letter.
        /// Number 4: 4/2 = 2 is even, so the digit '4'. Number 7: 7/2 = 3 is odd, so 'A' + 7 % 26
        /// gives 'H'.
        /// </summary>
        private string GenerateCheckCode()
        {
            int number;
            char code;
            String checkCode = String.Empty;
            System.Security.Cryptography.RandomNumberGenerator random = System.Security.Cryptography.RandomNumberGenerator.Create();
            byte[] buffer = new byte[4];
            for (int i = 0; i < 5; i++)
            {
                random.GetBytes(buffer);
                // Masking with int.MaxValue clears the sign bit, so the number is non-negative and
                // the modulo results stay in range.
                number = BitConverter.ToInt32(buffer, 0) & int.MaxValue;
                if (number / 2 % 2 == 0)
                    code = (char)('0' + (char)(number % 10));
                else
                    code = (char)('A' + (char)(number % 26));
                checkCode += code.ToString();
            }
            // The code is stored before it is returned, so the value kept in SiteLoad.Code is the
            // one drawn in the image.
            SiteLoad.Code = checkCode;
            return checkCode;
        }
        public void OutWrite()
        {
            string checkCode = GenerateCheckCode();
            if (string.IsNullOrEmpty(checkCode))
                checkCode = "Comic";
            #region 生成图片
            // Width is 12.5px per character, rounded up: 5 characters give ceil(62.5) = 63px;
            // height is fixed at 22px.
            Bitmap image = new System.Drawing.Bitmap((int)Math.Ceiling((checkCode.Length * 12.5)), 22);
            Graphics g = Graphics.FromImage(image);
            try
            {
                Random random = new Random();
                g.Clear(Color.White);
                // Ten silver lines are drawn before the text, so the text is painted over them.
                for (int i = 0; i < 10; i++)
                {
                    int x1 = random.Next(image.Width);
                    int x2 = random.Next(image.Width);
                    int y1 = random.Next(image.Height);
                    int y2 = random.Next(image.Height);
                    g.DrawLine(Pens.Silver, x1, y1, x2, y2);
                }
                // The font and gradient brush are disposed right after the single DrawString call.
                using (Font font = new System.Drawing.Font("Arial", 13, (System.Drawing.FontStyle.Bold)))
                using (System.Drawing.Drawing2D.LinearGradientBrush brush = new System.Drawing.Drawing2D.LinearGradientBrush(new Rectangle(0, 0, image.Width, image.Height),
                    Color.Black, Color.Gray, 1.2f, true))
                    g.DrawString(checkCode, font, brush, 2, 2);
                // Twenty grey pixels are set after the text, so they can land on the glyphs too.
                for (int i = 0; i < 20; i++)
                {
                    int x = random.Next(image.Width);
                    int y = random.Next(image.Height);
                    image.SetPixel(x, y, Color.FromArgb(139, 139, 139));
                }
                g.DrawRectangle(Pens.Silver, 0, 0, image.Width - 1, image.Height - 1);
                System.IO.MemoryStream ms = new System.IO.MemoryStream();
                image.Save(ms, System.Drawing.Imaging.ImageFormat.Gif);
                // ClearContent drops any buffered body before the binary GIF is written with its
                // image/gif content type.
                HttpContext.Current.Response.ClearContent();
                HttpContext.Current.Response.ContentType = "image/gif";
                HttpContext.Current.Response.BinaryWrite(ms.ToArray());
            }
            finally
            {
                // The finally block disposes the Graphics and Bitmap even if encoding or writing
                // fails.
                g.Dispose();
                image.Dispose();
            }
            #endregion 
        }
    }
}
