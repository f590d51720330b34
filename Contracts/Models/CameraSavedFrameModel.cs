/*
 * Wraps a Bitmap as a saved frame: Save writes a copy without alpha as a BMP at the given path,
 * then disposes the held image, and returns null.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using Contracts.Extensions;

namespace Contracts.Models
{
    public class CameraSavedFrameModel : ISavedFrame, IDisposable
    {
        private Bitmap _image;

        public object Save(string path)
        {
            /// Сохранение изображения
            try
            {
                // Errors from converting, writing or disposing are caught and dropped, so the
                // caller gets null either way.
                using (var tmp = Image.RemoveAlpha())
                {
                    tmp.Save(path, ImageFormat.Bmp);
                }

                Image.Dispose();
              
            }
            catch
            {

            }            
  
            return null;
           
        }

        public Bitmap Image
        {
            get
            {
                return _image;
            }
            set
            {
                _image = value;
            }
        }

        public void Dispose()
        {
            _image?.Dispose();
        }
    }
}
