/*
 * Handles a request for drinking-water solutions. It reads three required plan filters, two yes/no
 * flags and a JSON device list, and sums the device counts for each device type in that list. It
 * then looks up approved plans that match the required filters and continues only when exactly one
 * matches. That plan's detail rows are filtered by the summed counts and the flags, and for each
 * detail row the solution's sale price and its package goods are queried. The results go back as
 * one JSON success payload, while an empty or ambiguous match, or any thrown exception, produces a
 * failure response instead.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Bralera.Utils;
using Bralera.Core;
using Bralera.Models;
using Bralera.Web.Areas.Sms.Models;


namespace Bralera.Web.WebAPI.API
{
    public partial class WaterCaseSolutionHandler : BaseHandler
    {
        /// <summary>
        /// 获取饮水方案列表
        /// </summary>
        /// <param name="context"></param>
        protected void GetWaterProduct(HttpContext context)
        {
            // Everything runs inside one try block, so a malformed count or bad JSON input ends in
            // the catch below instead of a success response.
            try
            {
                //必选条件
                string WaterParentType = context.Request["WaterParentType"];
                string UsedType = context.Request["UsedType"];
                string DealCraft = context.Request["DealCraft"];
                //已选条件
                string IsQianDaoGX = context.Request["IsQianDaoGX"];
                // Only the exact string "1" yields true. A missing parameter or any other value
                // becomes false, and the flag is still applied as a filter later.
                bool IsQianDaoGXs = IsQianDaoGX == "1" ? true : false;
                string IsZiWaiXian = context.Request["IsZiWaiXian"];
                bool IsZiWaiXians = IsZiWaiXian == "1" ? true : false;
                string deviceList = context.Request["DeviceList"];    
                //反序列化数据  
                dynamic data = Newtonsoft.Json.JsonConvert.DeserializeObject(deviceList); 

                string type = "";        //设备主类型
                int GreaterEqualNum = 0;        //台数
                int WaterGreaterEqualNum = 0;       //台数
                int SoftWaterEqual = 0;        //大于等于的值    


                // Each element's codes are summed into its own count, then stored by its type. For
                // example, an element with value "01" and codes "2" and "3" gives 5, so
                // GreaterEqualNum becomes 5. A later element with the same type overwrites the
                // earlier sum, and types other than the three checked are summed but discarded.
                foreach (var row in data)
                {
                    int sellnum = 0;
                    type = row.value;
                    foreach (var row1 in row.list)
                    {
                        //获取台数m
                        string m = row1.code;
                        if (!string.IsNullOrEmpty(m))
                        {
                            // Empty codes are skipped, but a non-numeric code makes int.Parse
                            // throw, and the request then fails through the catch.
                            sellnum += int.Parse(m);
                        }
                    }
                    if (!string.IsNullOrEmpty(type))
                    {
                        if (type == "01")
                        {
                            GreaterEqualNum = sellnum;
                        }
                        if (type == "02")
                        {
                            WaterGreaterEqualNum = sellnum;
                        }
                        if (type == "03")
                        {
                            SoftWaterEqual = sellnum;
                        }
                    }

                }

                #region 查询签单单元
                //查询签单单元
                List<sys_WaterDispenserProgram> ProgramList = new sys_WaterDispenserProgramService().GetModelList(ParamQuery.Instance()
                    .Select("EmployeesID,ProvideWaterType")
                    .AndWhere("AuditState", "passed")
                    .AndWhere("WaterParentType", WaterParentType)
                    .AndWhere("UsedType", UsedType)
                    .AndWhere("DealCraft", DealCraft));

                // Zero approved plans fails with NotAcceptable; only exactly one plan goes on to
                // the detail query, and a count above one fails with NotAcceptable.
                if (ProgramList.Count == 0)
                {
                    //返回数据状态为空
                    Bralera.Utils.APIUtility.AjaxFail("0", "方案为空，请重新选择条件！", System.Net.HttpStatusCode.NotAcceptable, context);
                    return;
                }
                else if (ProgramList.Count == 1)
                {
                    //根据一个方案编号查询明细信息
                    ParamQuery GoodsList = new ParamQuery();
                    GoodsList.Select("Device, DeviceName, WaterDevice, WaterDeviceName, SellNumber, WaterSolutions, WaterSolutionsName");
                    GoodsList.From("sys_WaterDispenserProgramDetail");
                    GoodsList.AndWhere("EmployeesID", ProgramList[0].EmployeesID);
                    // A count of zero, whether from no matching element or from all-empty codes,
                    // adds no minimum, so the detail query is not restricted on that column.
                    if (GreaterEqualNum > 0)
                    {
                        GoodsList.AndWhere("SellNumber", GreaterEqualNum, Cp.GreaterEqual);
                    }
                    if (WaterGreaterEqualNum > 0)
                    {
                        GoodsList.AndWhere("WaterSellNumber", WaterGreaterEqualNum, Cp.GreaterEqual);
                    }
                    if (SoftWaterEqual > 0)
                    {
                        //查询软水和纯水
                        GoodsList.AndWhere("SoftWaterNumber", SoftWaterEqual, Cp.GreaterEqual);
                    }
                    // Unlike the counts, both flags are always added, so when a flag is absent
                    // only detail rows where it is false match.
                    GoodsList.AndWhere("IsQianDaoGX", IsQianDaoGXs);
                    GoodsList.AndWhere("IsZiWaiXian", IsZiWaiXians);
                    List<sys_WaterDispenserProgramDetail> ReturnModel_check = new sys_WaterDispenserProgramDetailService().GetModelList(GoodsList);
                    // A plan was found, but no detail row passes the count and flag filters, so a
                    // separate NotAcceptable message asks the caller to change the conditions.
                    if (ReturnModel_check.Count == 0)
                    {
                        //返回数据状态为空
                        Bralera.Utils.APIUtility.AjaxFail("0", "方案对应的明细为空，请重新选择条件！", System.Net.HttpStatusCode.NotAcceptable, context);
                        return;
                    }
                    else
                    {
                        // The provide-water type comes from the single matched plan and is
                        // repeated on every solution entry.
                        string ProvideWaterType = ProgramList[0].ProvideWaterType;
                        //字符串组合
                        List<object> WaterSolutionList = new List<object>();
                        // Each detail row becomes one entry in the response, and each entry costs
                        // two more queries: one for the price and one for the goods.
                        foreach (sys_WaterDispenserProgramDetail item in ReturnModel_check)
                        {
                            string WaterSolutionCode = item.WaterSolutions;
                            string WaterSolutionName = item.WaterSolutionsName;

                            #region 查询饮水方案的价格  而不是查这个方案在金蝶的价格

                            ParamQuery Cash_Param = new ParamQuery();
                            Cash_Param.Select("B.SalePrice");
                            Cash_Param.From(" sms_material B ");
                            // The price is taken only from enabled, undeleted materials without a
                            // ReplaceCode, matched by using the solution's own code as
                            // MaterialCode.
                            Cash_Param.AndWhere("B.IsEnable ", "true");
                            Cash_Param.AndWhere("B.Deleted ", "0");
                            Cash_Param.AndWhere("B.deleted ", "0");
                            Cash_Param.AndWhere("B.ReplaceCode", "(B.ReplaceCode='' or B.ReplaceCode is null)", Cp.SQL);
                            Cash_Param.AndWhere("MaterialCode", WaterSolutionCode);
                            // The result is kept as returned and placed in SalePrice unchanged.
                            object weightModelList = new sms_materialService().GetDynamic(Cash_Param);
                            #endregion

                            #region 查询对应的饮水方案的详情

                            ParamQuery ProductList = new ParamQuery();
                            ProductList.Select("B.FactoryCode,A.BillNo,B.IsEnable,A.RowId,A.GoodNo,B.LimitedTime,B.Pic,A.UnitPrice,B.CostPrice,A.EquipmentType,A.Num,A.Remark,A.MaterialGroup,A.Specifications,A.SerialNum,A.ManagementStyle, B.MaterialName as Name ,B.MaterialType as Catagory ,B.UsedBrand as Brand,A.Model,B.Unit,A.Seq,B.Introduce,B.InstructionsPic");
                            // The left join on GoodNo pairs package goods with their material
                            // data. The filters on B then drop goods whose material is disabled,
                            // deleted or replaced, and BillNo ties the goods to the solution code.
                            ProductList.From("sms_PackageGoods A left join sms_material B on B.MaterialCode = A.GoodNo");
                            ProductList.AndWhere("B.IsEnable ", "true");
                            ProductList.AndWhere("B.Deleted ", "0");
                            ProductList.AndWhere("B.deleted ", "0");
                            ProductList.AndWhere("B.ReplaceCode", "(B.ReplaceCode='' or B.ReplaceCode is null)", Cp.SQL);
                            ProductList.AndWhere("BillNo", WaterSolutionCode);

                            var datalist = new sms_productService().GetDynamicList(ProductList);

                            foreach (dynamic iten in datalist)
                            {
                                // Goods without a picture keep their empty value, since calling
                                // Replace on it would throw.
                                if (string.IsNullOrEmpty(iten.Pic))
                                {
                                    continue;
                                }
                                // The "/Upload" part of the picture path is swapped for the
                                // configured WaterSolutionImg prefix. The change is made on the
                                // items in datalist itself, which is then returned as GoodList.
                                iten.Pic = iten.Pic.Replace("/Upload", ZConfig.GetOtherConfigString("WaterSolutionImg"));
                            }
                            #endregion
                            //将模型变为json对象
                            WaterSolutionList.Add(new
                            {
                                WaterSolutionCode = WaterSolutionCode,
                                WaterSolutionName = WaterSolutionName,
                                ProvideWaterType = ProvideWaterType,
                                SalePrice = weightModelList,
                                GoodList = datalist

                            });
                        }

                        // The collected entries are wrapped in codeResult and serialized with
                        // JsonAllStringConvert before being sent as the success body.
                        var json = new codeResult<List<object>>(WaterSolutionList);
                        //返回数据
                        Bralera.Utils.APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(json), "操作成功", context);
                    }
                }
                else
                {
                    //匹配到多个方案
                    Bralera.Utils.APIUtility.AjaxFail("0", "匹配到多个方案，请重新选择条件！", System.Net.HttpStatusCode.NotAcceptable, context);
                    return;
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Any exception, whether from parsing, JSON or the queries, is reported with its
                // full text and a NotImplemented status.
                Bralera.Utils.APIUtility.OLAjaxReturnInfo("", ex.ToString(), System.Net.HttpStatusCode.NotImplemented, context, "0");
            }

        }
    }
}
