/*
 * Makes a thumbnail by loading an image file and working out a target size and a source rectangle
 * from ThumbnailOption. It then draws that rectangle, scaled with high-quality interpolation, into
 * a new bitmap and saves it in the given format. Sizes are computed with integer arithmetic, so
 * fractions are truncated.
 */
#region 导入命名空间
using System;
using System.Drawing;
using System.Security;
//读写跟路径相关文件，以及提供显示图形的模式
//提供显示图形的模式
using System.Drawing.Imaging;
#endregion

namespace VelveTia.FrameWork.Drawing
{
    /// <summary>
    /// 图片帮助类
    /// </summary>
    public static class ImageHelper
    {

        #region 生成缩略图
        /// <summary>
        /// 生成缩略图
        /// </summary>
        /// <param name="originalImagePath">源图路径（物理路径）</param>
        /// <param name="thumbnailPath">缩略图路径（物理路径）</param>
        /// <param name="imageFormat">存储图片格式</param>
        /// <param name="width">缩略图宽度</param>
        /// <param name="height">缩略图高度</param>
        /// <param name="thumbnailOption">生成缩略图处理类型</param>
        /// <exception cref="ArgumentNullException">ArgumentException</exception>
        /// <exception cref="OutOfMemoryException">OutOfMemoryException</exception>
        public static void MakeThumbnail(string originalImagePath, string thumbnailPath, ImageFormat imageFormat, int width, int height, ThumbnailOption thumbnailOption)
        {
            Image originalImage = Image.FromFile(originalImagePath);
            int towidth = width;
            int toheight = height;

            int x = 0;
            int y = 0;
            int ow = originalImage.Width;
            int oh = originalImage.Height;
            switch (thumbnailOption)
            {
                case ThumbnailOption.SetWeight:// 指定宽，高按比例
                    // Width is fixed and height follows the aspect ratio; the height argument is
                    // ignored. An 800 by 600 source at width 200 gives 600 * 200 / 800 = 150.
                    toheight = originalImage.Height * width / originalImage.Width;
                    break;
                case ThumbnailOption.SetHeight: //指定高，宽按比例
                    // Height is fixed and width follows the ratio: an 800 by 600 source at height
                    // 150 gives 800 * 150 / 600 = 200.
                    towidth = originalImage.Width * height / originalImage.Height;
                    break;
                case ThumbnailOption.CutHeightAndWeight://指定高宽裁减（不变形）   
                    // The target box keeps its exact size, and the source is cropped to the box's
                    // ratio around its centre. An 800 by 600 source going into 200 by 200 is wider
                    // than the box (1.33 > 1), so a 600 by 600 region starting at x = 100 is used.
                    // A taller source keeps its full width and is cropped at top and bottom
                    // instead.
                    if ((double)originalImage.Width / (double)originalImage.Height > (double)towidth / (double)toheight)
                    {
                        oh = originalImage.Height;
                        ow = originalImage.Height * towidth / toheight;
                        y = 0;
                        x = (originalImage.Width - ow) / 2;
                    }
                    else
                    {
                        ow = originalImage.Width;
                        oh = originalImage.Width * height / towidth;
                        x = 0;
                        y = (originalImage.Height - oh) / 2;
                    }
                    break;
                // SetHeightAndWeight and any other value stretch the whole source into width by
                // height, ignoring its ratio.
                default:
                    break;
            }
            //新建一个bmp图片
            System.Drawing.Image bitmap = new System.Drawing.Bitmap(towidth, toheight);
            //新建一个画板
            System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(bitmap);

            //设置高质量插值法
            graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;
            //设置高质量,低速度呈现平滑程度
            graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;

            //清空画布并以透明背景色填充   Color.Transparent
            graphics.Clear(Color.Transparent);
            //在指定位置并且按指定大小绘制原图片的指定部分
            graphics.DrawImage(originalImage, new Rectangle(0, 0, towidth, toheight),
                new Rectangle(x, y, ow, oh),
                GraphicsUnit.Pixel);
            try
            {
                //以指定格式保存缩略图
                bitmap.Save(thumbnailPath, imageFormat);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // The source, canvas and graphics are disposed here once saving ends, whether or
                // not it succeeded. Image.FromFile keeps the source file locked until then.
                originalImage.Dispose();
                bitmap.Dispose();
                graphics.Dispose();
            }
        }

        #endregion
    }
}
