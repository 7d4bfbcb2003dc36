using LannoBex.Common.Business;
using LannoBex.Common.Item;
using System;
using System.Collections.Generic;

namespace LannoBex.Common.Models
{
    /// <summary>
    /// This is the RuleTimeRange class
    /// </summary>
    public class RuleTimeRange : ICloneable
    {
        /// <summary>
        /// This property is used to get or set the start date
        /// </summary>
        public DateTime StartDate { get; set; }
        /// <summary>
        /// This property is used to get or set the end date
        /// </summary>
        public DateTime EndDate { get; set; }

        public RuleTimeRange()
        {
            // The default range runs from now to three months from now in local time, e.g. 10 Jan
            // to 10 Apr.
            StartDate = DateTime.Now;
            EndDate = DateTime.Now.AddMonths(3);
        }

        /// <summary>
        /// This method is used to clone the object
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            return new RuleTimeRange
            {
                StartDate = StartDate,
                EndDate = EndDate,
            };
        }
    }

    public class EncodingOptions : ICloneable
    {
        /// <summary>
        /// This property is used to get or set whether the header content type encoding is enabled
        /// </summary>
        public int HeaderContentTypeEncodingEnabled { get; set; }
        /// <summary>
        /// This property is used to get or set the header content type encoding
        /// </summary>
        public string HeaderContentTypeEncoding { get; set; }
        /// <summary>
        /// This property is used to get or set whether replacing HTML characters is enabled
        /// </summary>
        public int ReplaceHtmlCharactersEnabled { get; set; }

        public EncodingOptions()
        {
            // The enabled flags are ints, with 0 as the default; the encoding name defaults to
            // "utf-8".
            HeaderContentTypeEncodingEnabled = 0;
            HeaderContentTypeEncoding = "utf-8";

            ReplaceHtmlCharactersEnabled = 0;
        }

        public object Clone()
        {
            return new EncodingOptions()
            {
                HeaderContentTypeEncodingEnabled = HeaderContentTypeEncodingEnabled,
                HeaderContentTypeEncoding = HeaderContentTypeEncoding,
                ReplaceHtmlCharactersEnabled = ReplaceHtmlCharactersEnabled,
            };
        }
    }

    /// <summary>
    /// This is the RuleOptions class
    /// </summary>
    public class RuleOptions : ICloneable
    {
        /// <summary>
        /// This property is used to get or set whether is applied type
        /// </summary>
        public bool IsAppliedType { get; set; }
        /// <summary>
        /// This property is used to get or set whether is not applied type
        /// </summary>
        public bool IsNotAppliedType { get; set; }
        /// <summary>
        /// This property is used to get or set whether is time range type
        /// </summary>
        public bool IsTimeRangeType { get; set; }
        /// <summary>
        /// This property is used to get or set the time range
        /// </summary>
        public RuleTimeRange TimeRange { get; set; }

        public EncodingOptions Encoding { get; set; }

        public RuleOptions()
        {
            // Both applied and not-applied start true; the time range starts off.
            IsAppliedType = true;
            IsNotAppliedType = true;

            IsTimeRangeType = false;
            TimeRange = new RuleTimeRange();

            Encoding = new EncodingOptions();
        }

        /// <summary>
        /// This method is used to clone the object
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            return new RuleOptions
            {
                IsAppliedType = IsAppliedType,
                IsNotAppliedType = IsNotAppliedType,
                IsTimeRangeType = IsTimeRangeType,
                TimeRange = (RuleTimeRange)TimeRange?.Clone(),
                Encoding = (EncodingOptions)Encoding?.Clone(),
            };
        }
    }
    /// <summary>
    /// This is the RuleModel class
    /// </summary>
    public class RuleModel : ICloneable
    {
        /// <summary>
        /// This property is used to get or set the rule guid
        /// </summary>
        public Guid RuleGuid { get; set; }
        /// <summary>
        /// This property is used to get or set the order num
        /// </summary>
        public int OrderNum { get; set; }
        /// <summary>
        /// This property is used to get or set the general
        /// </summary>
        public RuleGeneral General { get; set; }
        /// <summary>
        /// This property is used to get or set the conditions
        /// </summary>
        public List<RuleCondition> Conditions { get; set; }
        /// <summary>
        /// This property is used to get or set the exceptions
        /// </summary>
        public List<RuleCondition> Exceptions { get; set; }
        /// <summary>
        /// This property is used to get or set the actions
        /// </summary>
        public List<RuleAction> Actions { get; set; }
        /// <summary>
        /// This property is used to get or set the options
        /// </summary>
        public RuleOptions Options { get; set; }

        /// <summary>
        /// Constructor of RuleModel class
        /// </summary>
        /// <param name="orderNum"></param>
        public RuleModel(int orderNum)
        {
            OrderNum = orderNum;
            RuleGuid = Guid.NewGuid();
            General = new RuleGeneral();
            Conditions = new List<RuleCondition>();
            Exceptions = new List<RuleCondition>();
            Actions = new List<RuleAction>();
            Options = new RuleOptions();
        }

        /// <summary>
        /// This method is used to clone the object
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            
            // Conditions, Exceptions and Actions are new lists that hold the same item objects as
            // the source; RuleGuid is kept.
            return new RuleModel(OrderNum)
            {
                RuleGuid = RuleGuid,
                OrderNum = OrderNum,
                General = (RuleGeneral)General.Clone(),
                Conditions = new List<RuleCondition>(Conditions),
                Exceptions = new List<RuleCondition>(Exceptions),
                Actions = new List<RuleAction>(Actions),
                Options = (RuleOptions)Options.Clone()
            };
        }
    }
}
