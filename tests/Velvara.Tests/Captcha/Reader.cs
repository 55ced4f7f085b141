// Reads the sign-in captcha image as the console's user does, for the tests: compiled and run with Mono, whose
// System.Drawing draws the candidate text with the same font, brush and place as Service/ValiCode, one character
// at a time, and keeps the character whose drawing matches the image best. Usage: mono Reader.exe image.gif
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

class Reader
{
    static bool Ink(Color c)
    {
        return c.R < 134; // the text is darker than the silver noise lines (192) and dots (139)
    }

    static void Main(string[] args)
    {
        using (Bitmap image = new Bitmap(args[0]))
        using (Font font = new Font("Arial", 13, FontStyle.Bold))
        using (LinearGradientBrush brush = new LinearGradientBrush(new Rectangle(0, 0, image.Width, image.Height), Color.Black, Color.Gray, 1.2f, true))
        {
            string code = "";
            for (int k = 0; k < 5; k++)
            {
                string best = null;
                int bestScore = int.MaxValue;
                foreach (char c in "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ")
                {
                    using (Bitmap draft = new Bitmap(image.Width, image.Height))
                    using (Graphics g = Graphics.FromImage(draft))
                    {
                        g.Clear(Color.White);
                        g.DrawString(code + c, font, brush, 2, 2);
                        g.DrawRectangle(Pens.Silver, 0, 0, draft.Width - 1, draft.Height - 1);
                        int right = 0;
                        for (int x = 0; x < draft.Width; x++)
                            for (int y = 0; y < draft.Height; y++)
                                if (Ink(draft.GetPixel(x, y))) right = x;
                        // pixels that differ count twice, ink that matches once the other way: a narrow
                        // character that covers part of a wider one does not win
                        int score = 0;
                        for (int x = 0; x <= right; x++)
                            for (int y = 0; y < draft.Height; y++)
                            {
                                bool drawn = Ink(draft.GetPixel(x, y));
                                if (drawn != Ink(image.GetPixel(x, y))) score += 2;
                                else if (drawn) score--;
                            }
                        if (score < bestScore)
                        {
                            bestScore = score;
                            best = code + c;
                        }
                    }
                }
                code = best;
            }
            Console.WriteLine(code);
        }
    }
}
