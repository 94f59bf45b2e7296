/*
 * Loads a skin image and its key=value settings and applies them to the command-line form. This
 * sets the background image, window size and transparency key, plus the command text box's size,
 * position, border, font and corner region, the results offset and the no-results color. Apply is
 * the only entry point. When the .skin file is missing it falls back to the form's embedded
 * background image and two built-in settings. Settings are applied in a fixed order on top of the
 * new form size, and every unset or unparsable value resets its property to a default, so nothing
 * carries over from a previously applied skin.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Text;
using System.Windows.Forms;
using log4net;
using UI.CustomForms;

/// <summary>
/// The Obbevel Skin format is pretty simple.
/// One image file (*.skin) in the skins folder, with an optional
/// settings file (*.ini) of the same name.
/// 
/// The settings file may contain:
/// 
/// For transparent windows:
/// 
/// obbevel.transparency=#00cccc
/// - OR
/// obbevel.transparency=FromImageCorner
/// 
/// Optional - For Editbox:
/// editbox.width=num
/// editbox.heigth=num
/// editbox.x=num
/// editbox.y=num
/// editbox.style=3D|None
/// editbox.font.size=num
/// editbox.corner.radius=num
/// 
/// Optional - For results:
/// results.window.offset=num
/// no.results.color=#rrggbb|name
/// </summary>
namespace UI.Utilities {
    
    internal class Skinner {
        private static readonly ILog log=LogManager.GetLogger(typeof(Skinner));
        
        /// <summary>
        /// Keys recognised in the .ini file. They are matched exactly after trimming, so they are
        /// case-sensitive.
        /// </summary>
        public const string EDITBOX_CORNER_RADIUS="editbox.corner.radius";
        public const string EDITBOX_WIDTH="editbox.width";
        public const string EDITBOX_HEIGTH="editbox.heigth";
        public const string EDITBOX_X="editbox.x";
        public const string EDITBOX_Y="editbox.y";
        public const string EDITBOX_STYLE="editbox.style";
        public const string OBBEVEL_TRANSPARENCY="obbevel.transparency";
        public const string EDITBOX_FONT_SIZE="editbox.font.size";
        public const string RESULTS_WINDOW_OFFSET="results.window.offset";
        public const string NO_RESULTS_COLOR="no.results.color";

        /// <summary>
        /// The form being skinned; every Apply* helper writes straight to its properties.
        /// </summary>
        CustomForms.CommandLineForm form;

        public Skinner(CustomForms.CommandLineForm form) {
            this.form=form;
        }


        /// <summary>
        /// Returns true if skin file exists
        /// </summary>
        /// <param name="skinName">skin name</param>
        /// <returns></returns>
        public bool SkinFileExists(string skinName) {
            
            // Looked for as Apply does: in the skins folder with a .skin extension.
            return File.Exists(SkinFile(skinName));
        }

        /// <summary>
        /// Applies the skin to the gui
        /// </summary>
        /// <param name="skinName">Skin to use</param>
        public void Apply(string skinName) {

            Bitmap bmp;   
            Dictionary<string,string> settings;

            // The settings file is only read when the .skin image exists; an .ini next to a
            // missing image is ignored.
            string skin=SkinFile(skinName);

            if(File.Exists(skin)) {
                bmp=new Bitmap(skin);
                settings=ReadSettings(skinName);
            } else {
                // Fire resource manager and get the default image
                System.ComponentModel.ComponentResourceManager resources=new System.ComponentModel.ComponentResourceManager(typeof(CustomForms.CommandLineForm));
                bmp=(Bitmap)resources.GetObject("$this.BackgroundImage");

                // And put some default config
                settings=new Dictionary<string,string>();
                // define mandatory settings
                settings.Add(EDITBOX_WIDTH,"433");
                settings.Add(EDITBOX_X,"188");
            }

            // The earlier skin's image is released, which also frees its file.
            Image oldImage=form.BackgroundImage;
            form.BackgroundImage=bmp;
            if(oldImage!=null) {
                oldImage.Dispose();
            }
            // The form is sized before ApplySettings because the default box width (form width
            // minus 40) and the default centred Y are both computed from the form size.
            form.Size=bmp.Size;

            ApplySettings(bmp,settings);
            form.ApplyTextStyle();
        }

        // helper methods from here

        private string SkinFile(string skinName) {
            // For example, skin "blue" maps to the skins folder plus the platform separator plus
            // "blue.skin".
            StringBuilder sb=new StringBuilder();
            sb.Append(PathHelper.SkinsDir);
            sb.Append(Path.DirectorySeparatorChar);
            sb.Append(skinName);
            sb.Append(".skin");
            return sb.ToString();
        }

        private string SkinSettingsFile(string skinName) {
            StringBuilder sb=new StringBuilder();
            sb.Append(PathHelper.SkinsDir);
            sb.Append(Path.DirectorySeparatorChar);
            sb.Append(skinName);
            sb.Append(".ini");
            return sb.ToString();
        }
        
        #region graphics
        /// <summary>
        /// An empty color leaves the image untouched, but BackColor and TransparencyKey are still
        /// assigned it, so a key set by an earlier skin does not carry over.
        /// </summary>
        private void MakeTransparent(Bitmap image, Color col) {
            if(!col.IsEmpty) {
                image.MakeTransparent(col);
            }

            form.BackColor=col;
            form.TransparencyKey=col;
        }

        private void MakeTransparent(Bitmap image) {
            // The top-left pixel defines the transparent color, so the skin image needs no
            // separate color setting.
            MakeTransparent(image,image.GetPixel(0,0));
        }

        /// <summary>
        /// Returns an empty dictionary when no .ini exists, which makes every helper fall back to
        /// its default.
        /// </summary>
        private Dictionary<string,string> ReadSettings(string skinName) {
            Dictionary<string,string> ret=new Dictionary<string,string>();
            string file=SkinSettingsFile(skinName);
            if(!File.Exists(file)) {
                return ret;
            }

            string[] lines=File.ReadAllLines(file);
            foreach(string line in lines) {
                // A line with no '=' or with more than one (e.g. "a=b=c") does not split into
                // exactly 2 parts and is skipped, as is a line with a blank key.
                string[] parsed=line.Split(new  char[] { '=' });
                if(parsed.Length == 2 && parsed[0].Trim().Length > 0) {
                    // A repeated key takes the value of its last line.
                    ret[parsed[0].Trim()]=parsed[1].Trim();

                }
            }
            return ret;
        }

        /// <summary>
        /// Traces the outline clockwise from the top edge. Each corner is an arc inside a square of
        /// side 2*radius, the arcs are joined by straight lines, and CloseFigure links the last arc
        /// back to the start. For a 100x20 box with radius 5, the top-right arc sits in the square
        /// at (90,0) of side 10, sweeping from 270 to 360 degrees.
        /// </summary>
        private static GraphicsPath RoundedCorners(Size size,int radius) {
            GraphicsPath ret=new GraphicsPath();
            ret.AddLine(radius,0,size.Width-radius*2,0);
            ret.AddArc(size.Width-radius*2,0,radius*2,radius*2,270,90);
            ret.AddLine(size.Width,radius,size.Width,size.Height-radius*2);
            ret.AddArc(size.Width-radius*2,size.Height-radius*2,radius*2,radius*2,0,90);
            ret.AddLine(size.Width-radius*2,size.Height,radius,size.Height);
            ret.AddArc(0,size.Height-radius*2,radius*2,radius*2,90,90);
            ret.AddLine(0,size.Height-radius*2,0,radius);
            ret.AddArc(0,0,radius*2,radius*2,180,90);
            ret.CloseFigure();
            return ret;
        }


        #endregion
        #region ApplySettings
        /// <summary>
        /// Order matters. Width and height are set before Y, whose default centres the box using
        /// its height, and before the corner radius, whose region is built from the box size.
        /// </summary>
        private void ApplySettings(Bitmap image, Dictionary<string,string> data) {
            ApplyTransparency(data,image);
            ApplyEditBoxWidth(data);
            ApplyEditBoxHeigth(data);
            ApplyEditBoxX(data);
            ApplyEditBoxY(data);
            ApplyEditBoxStyle(data);
            ApplyEditBoxFontSize(data);
            ApplyResultsWindowOffset(data);
            ApplyNoResultsColor(data);
            ApplyCornerRadius(data);
        }

        /// <summary>
        /// The accepted range is -30 to 100 inclusive. An out-of-range value such as 150 is thrown
        /// into the same catch as a parse error and becomes 10.
        /// </summary>
        private void ApplyResultsWindowOffset(Dictionary<string,string> data) {
            if(data.ContainsKey(RESULTS_WINDOW_OFFSET)) {
                try {
                    int value=Int32.Parse(data[RESULTS_WINDOW_OFFSET]);
                    if(value<-30 || value>100) {
                        throw new Exception();
                    }
                    form.ResultsWindowOffset=value;
                } catch(Exception) {
                    log.Error("Wrong results.window.offset: "+data[RESULTS_WINDOW_OFFSET]);
                    form.ResultsWindowOffset=10;
                }
            } else
                form.ResultsWindowOffset=10;
        }

        private void ApplyEditBoxFontSize(Dictionary<string,string> data) {
            if(data.ContainsKey(EDITBOX_FONT_SIZE)) {
                try {
                    // Parsed with the invariant culture, so "10.5" reads as ten and a half in any
                    // user locale. Only the size changes; the existing font family is kept.
                    float font_size=float.Parse(data[EDITBOX_FONT_SIZE],System.Globalization.CultureInfo.InvariantCulture);
                    form.CommandTextBox.Font=new System.Drawing.Font(form.CommandTextBox.Font.FontFamily,font_size);
                } catch(Exception) {
                    log.Error("Error parsing editbox font size: "+data[EDITBOX_FONT_SIZE]);
                    form.CommandTextBox.Font=new System.Drawing.Font(form.CommandTextBox.Font.FontFamily,10.5F);
                }
            } else {
                form.CommandTextBox.Font=new System.Drawing.Font(form.CommandTextBox.Font.FontFamily,10.5F);
            }
        }

        private void ApplyTransparency(Dictionary<string,string> data,Bitmap image) {

            if(data.ContainsKey(OBBEVEL_TRANSPARENCY)) {
                string v=data[OBBEVEL_TRANSPARENCY].Trim().ToLower();
                // The value has already been lowercased, so "FromImageCorner" matches in any
                // letter case.
                if("fromImageCorner".ToLower().Equals(v)) {

                    // the color will be the one used on pixel 0,0
                    MakeTransparent(image);
                    return;
                }

                try {
                    // it will be a pseudo html color
                    Color col=ColorTranslator.FromHtml(v);
                    MakeTransparent(image,col);
                    return;
                } catch {
                    // not a valid color, fall through to no transparency
                }

            }


            // Reached when the key is absent or its value is unparsable; passing Color.Empty
            // resets the form's transparency key.
            MakeTransparent(image,Color.Empty);
        }

        private void ApplyEditBoxStyle(Dictionary<string,string> data) {
            if(data.ContainsKey(EDITBOX_STYLE)) {
                string v=data[EDITBOX_STYLE].Trim().ToLower();
                // Only "3d", trimmed and in any case, selects a 3D border; any other value is
                // logged and the box is drawn borderless.
                if("3d".Equals(v)) {
                    form.CommandTextBox.BorderStyle=BorderStyle.Fixed3D;
                } else {
                    log.Error("Unknown editbox style: "+data[EDITBOX_STYLE]);
                    form.CommandTextBox.BorderStyle=BorderStyle.None;
                }
            } else {
                form.CommandTextBox.BorderStyle=BorderStyle.None;
            }
        }

        private void ApplyEditBoxWidth(Dictionary<string,string> data) {
            if(data.ContainsKey(EDITBOX_WIDTH)) {
                try {
                    int value=Int32.Parse(data[EDITBOX_WIDTH]);
                    form.CommandTextBox.Width=value;
                } catch(Exception) {
                    log.Error("Error parsing editbox width: "+data[EDITBOX_WIDTH]);
                    // The fallback width is 40 pixels less than the form's, e.g. 400 on a 440-wide
                    // skin.
                    form.CommandTextBox.Width=form.Width-40;
                }
            } else {
                form.CommandTextBox.Width=form.Width-40;
            }
        }


        private void ApplyEditBoxHeigth(Dictionary<string,string> data) {
            if(data.ContainsKey(EDITBOX_HEIGTH)) {
                try {
                    int value=Int32.Parse(data[EDITBOX_HEIGTH]);
                    form.CommandTextBox.Height=value;
                } catch(Exception) {
                    log.Error("Error parsing editbox heigth: "+data[EDITBOX_HEIGTH]);
                    form.CommandTextBox.Height=20;
                }
            } else {
                form.CommandTextBox.Height=20;
            }

        }

        private void ApplyEditBoxX(Dictionary<string,string> data) {
            if(data.ContainsKey(EDITBOX_X)) {
                try {
                    int editpos_x=Int32.Parse(data[EDITBOX_X]);
                    form.CommandTextBox.Left=editpos_x;
                } catch(Exception) {
                    log.Error("Error parsing editbox x position: "+data[EDITBOX_X]);
                    form.CommandTextBox.Left=20; // default

                }
            } else {
                form.CommandTextBox.Left=20; // default
            }
        }

        private void ApplyEditBoxY(Dictionary<string,string> data) {
            if(data.ContainsKey(EDITBOX_Y)) {
                try {
                    int editpos_y=Int32.Parse(data[EDITBOX_Y]);
                    form.CommandTextBox.Top=editpos_y;
                } catch(Exception) {
                    log.Error("Error parsing editbox y position: "+data[EDITBOX_Y]);
                    // Vertically centres the box: a 60-pixel form and a 20-pixel box give Top = 30
                    // - 10 = 20. This relies on the height having been applied first.
                    form.CommandTextBox.Top=(form.Height/2)-(form.CommandTextBox.Height/2);
                }

            } else {
                form.CommandTextBox.Top=(form.Height/2)-(form.CommandTextBox.Height/2);
            }
        }

        private void ApplyCornerRadius(Dictionary<string,string> data) {
            if(data.ContainsKey(EDITBOX_CORNER_RADIUS)) {
                try {
                    int radius=Int32.Parse(data[EDITBOX_CORNER_RADIUS]);

                    // The path is only needed to build the Region, so it is disposed here while
                    // the Region keeps the shape.
                    using(GraphicsPath p=RoundedCorners(form.CommandTextBox.Size,radius)) {
                        form.CommandTextBox.Region=new Region(p);
                    }

                } catch(Exception) {
                    log.Error("Error parsing editbox corner radius: "+data[EDITBOX_CORNER_RADIUS]);
                    // On a bad radius the box gets a plain rectangular region of its own size,
                    // replacing any rounded region from an earlier skin.
                    form.CommandTextBox.Region=new Region(new Rectangle(Point.Empty,form.CommandTextBox.Size));
                    return;
                }
            } else {
                // Without a radius the region is reset to the box's full rectangle.
                form.CommandTextBox.Region=new Region(new Rectangle(Point.Empty,form.CommandTextBox.Size));
            }
        }


        private void ApplyNoResultsColor(Dictionary<string,string> data) {
            if(data.ContainsKey(NO_RESULTS_COLOR)) {
                string color=data[NO_RESULTS_COLOR];
                if(!string.IsNullOrEmpty(color)) {
                    color=color.Trim();
                    try {
                        // Values starting with '#' are parsed as HTML hex; anything else is looked
                        // up as a known color name.
                        if(color.StartsWith("#")) {
                            form.NoResultsColor=ColorTranslator.FromHtml(color);
                        } else {
                            Color col=Color.FromName(color);
                            // Color.FromName returns a color whose ARGB is 0 for a name it does
                            // not know, so 0 marks an unknown name such as "bleu".
                            if(col.ToArgb()!=0) {

                                form.NoResultsColor=col;
                            } else {
                                log.Error("Bad color was specified: "+data[NO_RESULTS_COLOR]);
                                form.NoResultsColor=Color.Empty;
                            }
                        }
                    } catch(Exception) {
                        log.Error("Bad color was specified: "+data[NO_RESULTS_COLOR]);
                        form.NoResultsColor=Color.Empty;
                    }
                } else {
                    // Empty or missing values, like bad ones, store Color.Empty on the form.
                    form.NoResultsColor=Color.Empty;
                }
            } else {
                form.NoResultsColor=Color.Empty;
            }
        }
        #endregion
    }



}
