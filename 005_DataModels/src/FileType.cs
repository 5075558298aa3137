using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DataModels
{
    /// <summary>
    /// This class represents recognized media types that map to file extensions
    /// </summary>
    public class FileType : UniqueNameBasedModel
    {
        /// <summary>
        /// Gets or sets the extension.
        /// </summary>
        /// <value>
        /// The extension.
        /// </value>
        [Required]
        [StringLength(50)]
        [Index(IsUnique = true)]
        public string Extension { get; set; }

        /// <summary>
        /// Gets or sets the type of the MIME.
        /// </summary>
        /// <value>
        /// The type of the MIME.
        /// </value>
        [Required]
        [StringLength(100)]
        public string MimeType { get; set; }
       
        /// <summary>
        /// UTF-8, since most plain text is UTF-8. If you receive application/octet-stream you can do anything
        /// </summary>
        /// <value>
        /// The text.
        /// </value>
        public static FileType Text
        {
            // Every static property builds a new instance on each read. Changing a returned object
            // never affects later reads, and two reads are never the same reference.
            get 
            {
                return new FileType { Name = "Text, (generally ASCII or ISO 8859-n)", Extension = ".txt", MimeType = "text/plain" };
            }
        }

        /// <summary>
        /// If you receive application/octet-stream you know it's binary, but not necessarily which type
        /// </summary>
        /// <value>
        /// The binary.
        /// </value>
        public static FileType Binary
        {
            get 
            {
                // application/octet-stream says only that the data is binary, not which format it
                // is.
                return new FileType { Name = "Any kind of binary data", Extension = ".bin", MimeType = "application/octet-stream" };   
            }
        }

        /// <summary>
        /// Microsoft Word
        /// </summary>
        /// <value>
        /// The microsoft word.
        /// </value>
        public static FileType MicrosoftWord
        {
            get 
            {
                // ".doc" is the older Word format. ".docx" has its own entry with a different MIME
                // type.
                return new FileType { Name = "Microsoft Word", Extension = ".doc", MimeType = "application/msword" };   
            }
        }

        /// <summary>
        /// Microsoft Word (OpenXML)
        /// </summary>
        /// <value>
        /// The microsoft word open XML.
        /// </value>
        public static FileType MicrosoftWordOpenXML
        {
            get 
            {
                return new FileType { Name = "Microsoft Word (OpenXML)", Extension = ".docx", MimeType = "application/vnd.openxmlformats-officedocument.wordprocessingml.document" };
            }
        }

        /// <summary>
        /// Microsoft favicon format
        /// </summary>
        /// <value>
        /// The icon format.
        /// </value>
        public static FileType IconFormat
        {
            get
            {
                // Extensions must stay distinct across entries, because Extension carries a unique
                // index in the database.
                return new FileType { Name = "Icon format", Extension = ".ico", MimeType = "image/vnd.microsoft.icon" };
            }
        }

        /// <summary>
        /// JPEG JFIF image; Defined in RFC 1341,[3] the first version of the standard for MIME.[4]
        /// </summary>
        /// <value>
        /// The JPEG images.
        /// </value>
        public static FileType JPEGImages
        {
            get
            {
                // Extension holds two extensions separated by a space. An exact match on ".jpg" or
                // ".jpeg" alone will not find this entry.
                return new FileType { Extension = ".jpeg .jpg", MimeType = "image/jpeg", Name = "JPEG images" };
            }
        }

        /// <summary>
        /// JavaScript
        /// </summary>
        /// <value>
        /// The java script.
        /// </value>
        public static FileType JavaScript
        {
            get
            {
                // The name is "JavaScript" and the extension is ".js", matched exactly as written.
                return new FileType { Extension = ".js", MimeType = "text/javascript", Name = "JavaScript" };
            }
        }

        /// <summary>
        /// JavaScript Object Notation[8]
        /// </summary>
        /// <value>
        /// The JSON format.
        /// </value>
        public static FileType JSONFormat
        {
            get
            {
                // Both the MIME type and the extension are fixed strings, compared exactly as
                // written.
                return new FileType { Extension = ".json", MimeType = "application/json", Name = "JSON format" };
            }
        }

        /// <summary>
        /// Portable Network Graphics;[2] Registered,[12] Defined in RFC 2083[13]
        /// </summary>
        /// <value>
        /// The PNG.
        /// </value>
        public static FileType PNG
        {
            get
            {
                return new FileType { Extension = ".png", MimeType = "image/png", Name = "Portable Network Graphics" };
            }
        }

        /// <summary>
        /// Adobe Portable Document Format (PDF), a universal file format that preserves all of the fonts, formatting, colours and graphics of any source document, regardless of the application and platform used to create it.[14]
        /// </summary>
        /// <value>
        /// The PDF.
        /// </value>
        public static FileType PDF
        {
            get
            {
                // Each entry fills Name, Extension and MimeType. Extension and MimeType are
                // required, and Extension is capped at 50 characters.
                return new FileType { Extension = ".pdf", MimeType = "application/pdf", Name = "Adobe Portable Document Format (PDF)" };
            }
        }

        /// <summary>
        /// Tagged Image File Format (TIFF)
        /// </summary>
        /// <value>
        /// The TIFF.
        /// </value>
        public static FileType TIFF
        {
            get
            {
                // Like JPEG, this holds two space-separated extensions in one Extension value, so
                // matching either alone fails.
                return new FileType { Extension = ".tif .tiff", MimeType = "image/tiff", Name = "Tagged Image File Format (TIFF)" };
            }
        }

        /// <summary>
        /// Microsoft Excel
        /// </summary>
        /// <value>
        /// The microsoft excel.
        /// </value>
        public static FileType MicrosoftExcel
        {
            get
            {
                return new FileType { Extension = ".xls", MimeType = "application/vnd.ms-excel", Name = "Microsoft Excel" };
            }
        }

        /// <summary>
        /// Microsoft Access
        /// </summary>
        /// <value>
        /// The microsoft access.
        /// </value>
        public static FileType MicrosoftAccess
        {
            get
            {
                return new FileType { Extension = ".mdb", MimeType = "application/x-msaccess", Name = "Microsoft Access" };
            }
        }

        /// <summary>
        /// Microsoft Excel (OpenXML)
        /// </summary>
        /// <value>
        /// The microsoft excel open XML.
        /// </value>
        public static FileType MicrosoftExcelOpenXML
        {
            get
            {
                return new FileType { Extension = ".xlsx", MimeType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", Name = "Microsoft Excel (OpenXML)" };
            }
        }

        /// <summary>
        /// XML documents
        /// </summary>
        /// <value>
        /// The XML.
        /// </value>
        public static FileType XML
        {
            get
            {
                // application/xml is used here, not text/xml.
                return new FileType { Extension = ".xml", MimeType = "application/xml", Name = "XML" };
            }
        }

        /// <summary>
        /// ZIP archive files; Registered[37]
        /// </summary>
        /// <value>
        /// The zip archive.
        /// </value>
        public static FileType ZipArchive
        {
            get
            {
                return new FileType { Extension = ".zip", MimeType = "application/zip", Name = "ZIP archive" };
            }
        }

        /// <summary>
        /// Returns a new array of new instances on every call, so callers may change the result
        /// freely. Every known type must be listed here by hand; a new static property is not
        /// picked up automatically.
        /// </summary>
        public static FileType[] GetKnownTypes()
        {
            return new FileType[] { FileType.Binary,
                                    FileType.IconFormat,
                                    FileType.JavaScript,
                                    FileType.JPEGImages,
                                    FileType.JSONFormat,
                                    FileType.MicrosoftWord,
                                    FileType.MicrosoftWordOpenXML,
                                    FileType.MicrosoftExcel,
                                    FileType.MicrosoftExcelOpenXML,
                                    FileType.PDF,
                                    FileType.PNG,
                                    FileType.Text,
                                    FileType.TIFF,
                                    FileType.XML,
                                    FileType.ZipArchive };
        }
    }
}
