/*
 * Holds one NC comment as bare text plus the mark that introduced it, and rebuilds its written
 * form on demand. FullText, which ToString returns, prefixes the text with a semicolon, double
 * slash or percent mark, or wraps it in full-width quotes.
 */
using Hi.Integration;

namespace Hi.Numerical
{
    /// <summary>
    /// 文本段落
    /// 支持单行注释
    /// ;ooo or //ooo or %ooo or 全角“ooo”
    /// </summary>
    public class HardNcComment
    {
        string content;
        CommentMark commentSignEnum;

        /// <summary>
        /// 获取或设置 content
        /// </summary>
        public string Content
        {
            get
            {
                return this.content;
            }
            set
            {
                this.content = value;
            }
        }
       
        /// <summary>
        /// 获取或设置 commentSignEnum
        /// </summary>
        public CommentMark CommentMark
        {
            get
            {
                return this.commentSignEnum;
            }
            set
            {
                this.commentSignEnum = value;
            }
        }
        
      
        
        /// <summary>
        /// 构造函数
        /// </summary>
        public HardNcComment(string content, CommentMark commentSignEnum)
        {
            // Neither argument is checked; a null content is kept and later concatenates as an
            // empty string, so FullText yields just the mark.
            this.Content = content;
            this.CommentMark = commentSignEnum;
        }
       
        public string FullText
        {
            get
            {
                // Only these four marks produce text; any other CommentMark value throws
                // NotImplementedException, and so does ToString.
                switch (this.CommentMark)
                {
                    // Quote is the only mark that also appends a closing character after the
                    // content.
                    case CommentMark.Quote:
                        return ConstValue.DOUBLE_QUOTATION_MARK_FULL_WIDTH_LEFT + this.Content + ConstValue.DOUBLE_QUOTATION_MARK_FULL_WIDTH_RIGHT;
                    case CommentMark.Semicolon:
                        return ConstValue.COMMENT_MASK_SEMICOLON + this.Content;
                    case CommentMark.DoubleSlash:
                        return ConstValue.COMMENT_MASK_DOUBLE_SLASH + this.Content;
                    case CommentMark.HeadPercent:
                        return ConstValue.COMMENT_MASK_PERCENT + this.Content;
                    default:
                        throw new System.NotImplementedException();
                }
            }
        }




        /// <summary>
        /// 返回字符串描述。
        /// </summary>
        /// <returns>返回字符串描述。</returns>
        public override string ToString()
        {
            return this.FullText;
        }
    }
}
