/*
 * Reads a JSON object of requested products from the ProductList request field and returns, for
 * each one found, a summary of its material record together with its BOM component list. Each
 * entry's code is matched against enabled, non-deleted sms_material rows, and a code with no match
 * ends the request with a failure response. Numeric unit codes on products and components are
 * replaced by their BasicUnit text through one shared code service, and picture paths get a
 * configured prefix. Components come from sms_productGoods joined to sms_material, and the
 * collected list is serialized into a success response, while any thrown exception becomes a
 * failure response instead.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Net;
using Newtonsoft.Json;
using Bralera.Utils;
using System.Text.RegularExpressions;
using Bralera.Models;
using Bralera.Core;

namespace Bralera.Web.WebAPI.API
{
    /// <summary>
    /// 水案处理模块
    /// </summary>
    public partial class WaterCaseSolutionHandler : BaseHandler
    {
        /// <summary>
        /// 获取方案的产品和Bom單信息
        /// </summary>
        /// <param name="context"></param>
        protected void GetProductAndBom(HttpContext context)
        {
            // Any exception thrown anywhere in the body is reported by the catch block below
            // instead of propagating to the caller.
            try
            {
                #region 参数处理

                // One code service instance is reused for every unit-code lookup, for both the
                // products and their components.
                sys_codeService codeservice = new sys_codeService();
                // ProductList is iterated as a JSON object: each property's Name is a list key
                // such as JSlist, and its Value carries code, Num and MaterialName, e.g.
                // {"JSlist":{"code":"M1","Num":2,"MaterialName":"Pump"}}.
                string ProductListInfo = context.Request["ProductList"];
                //获取单据编号,和BOM单号列表
                dynamic pObj = JsonConvert.DeserializeObject<dynamic>(ProductListInfo);
                string BillNo = "";
                string Name = "";
                string MaterialName = "";
                // Num is overwritten for every property; it multiplies the product price and is
                // copied into that product's summary.
                int Num = 0;
                decimal MoneyA = 0;
                // Pic and UsedType collect values joined with a trailing comma, so pictures a, b
                // and c from three listed products give "a,b,c,".
                string Pic = String.Empty;
                string UsedType = String.Empty;
                // IDG counts the products found so far and rises once per successful material
                // lookup.
                int IDG = 0; //判断是第几个产品
                List<object> list = new List<object>();//用来存产品

                // Properties are handled in document order, and each property's values replace
                // those of the previous one.
                foreach (var temp in pObj)
                {
                    Name = temp.Name;
                    // An absent or null code leaves BillNo null, so the Trim call below throws and
                    // the outer catch reports the failure.
                    BillNo = temp.Value.code;
                    Num = temp.Value.Num;
                    MaterialName = temp.Value.MaterialName;
                    // An entry whose code is blank or whitespace goes to the else branch and is
                    // skipped without any error.
                    if (!string.IsNullOrEmpty(BillNo.Trim()))    //如果标准物料不空则先查    
                    {
                        ParamQuery i2p = new ParamQuery();
                        i2p.Select("B.FactoryCode,B.IsEnable,B.LimitedTime,B.Pic,B.SalePrice,B.Model, B.MaterialName as Name ,B.EquipmentType,B.MaterialType as Catagory ,B.UsedBrand as Brand,B.Unit,B.Introduce,B.InstructionsPic,B.Remark as Remarkstr,B.UsedType")
                            .From(" sms_material B ")
                            .AndWhere("B.IsEnable ", "true").AndWhere("B.Deleted ", "0")//删除标记为0
                            .AndWhere("B.MaterialCode", BillNo.Trim());
                        // A missing material sends a failure response and returns at once, so
                        // entries already collected in list are never sent.
                        var product = new sms_productService().GetDynamic(i2p);
                        if (product == null)
                        {
                            APIUtility.AjaxFail("0", MaterialName + "无此产品数据，请确认！", HttpStatusCode.NotAcceptable, context);
                            return;
                        }
                        else
                        {
                            IDG++;
                        }
                        // Only products listed under the JSlist, CSlist or RSlist keys add their
                        // picture and used type to the joined strings.
                        if (!string.IsNullOrEmpty(Name) && (Name == "JSlist" || Name == "CSlist" || Name == "RSlist"))
                        {
                            #region
                            Pic += product.Pic + ",";

                            UsedType += product.UsedType + ",";
                            #endregion
                        }

                        // The price is kept as an int; a zero price skips the conversion, and a
                        // value outside the int range leaves it at 0.
                        int _SalePrice = 0;
                        if (product.SalePrice != 0)
                        {
                            try
                            {
                                _SalePrice = Convert.ToInt32(product.SalePrice);
                            }
                            catch (OverflowException)
                            {

                            }
                        }

                        #region 单位编码转换为名称
                        if (!string.IsNullOrEmpty(product.Unit))
                        {
                            // The pattern accepts only digits; an empty unit would also match,
                            // which is why the empty check above comes first, so "12" is looked up
                            // while "pcs" is kept unchanged.
                            Regex reg = new Regex("^[0-9]*$");
                            bool isNum = reg.IsMatch(product.Unit);
                            if (isNum)
                            {
                                var Catagory = codeservice.GetModel(ParamQuery.Instance().Select("Code as value,Text as text")
                                    .AndWhere("CodeType", "BasicUnit").AndWhere("IsEnable", 1)
                                    .AndWhere("Code", product.Unit));

                                // The looked-up code's Text replaces the numeric unit in place, so
                                // the summary built later carries the readable name.
                                product.Unit = Catagory.Text;
                            }
                        }
                        #endregion

                        if (!string.IsNullOrEmpty(product.Pic))
                        {
                            // Replace is case-sensitive, so only the exact "/Upload" spelling is
                            // rewritten here, while Introduce below rewrites only "/upload".
                            product.Pic = product.Pic.Replace("/Upload", ZConfig.GetOtherConfigString("ProductImg"));   //路径加前缀
                        }

                        #region 介绍图片路径加前缀
                        if (!String.IsNullOrEmpty(product.Introduce))
                        {
                            product.Introduce = product.Introduce.Replace("/upload", ZConfig.GetOtherConfigString("ProductImg"));
                        }
                        #endregion

                        // The integer price times the quantity is added, e.g. a price of 150 with
                        // Num 2 adds 300.
                        MoneyA += _SalePrice * Num;
                        // This continue skips to the next product. The matching product gets no BOM
                        // entry, and later products are still processed. Products already added are
                        // still returned, and this product's price is already in MoneyA.
                        if (!string.IsNullOrEmpty(product.UsedType) && product.UsedType == "170")  //水箱浮球阀
                        {
                            continue;
                        }

                        if (!string.IsNullOrEmpty(BillNo))
                        {
                            #region 查sms_productGoods表中产品GoodNo
                            // Components are sms_productGoods rows whose BillNo is this material
                            // code, with equipment type 990 and not deleted, joined to enabled,
                            // non-deleted materials that have no ReplaceCode; HasUniversality
                            // starts as '0' so it can be switched per row.
                            ParamQuery i = new ParamQuery();

                            i.Select(" ' ' as Guid,B.FactoryCode,A.BillNo,B.IsEnable,A.RowId,A.GoodNo,B.LimitedTime,A.Money,B.SalePrice,B.CostPrice,A.EquipmentType,\r\nA.Num,A.Remark,A.MaterialGroup,A.Specifications,A.SerialNum,A.ManagementStyle, B.MaterialName as Name ,B.MaterialType as Catagory ,B.UsedBrand as Brand,\r\nA.Model,B.Unit,A.Seq,B.CompanyCode,B.UsedType,A.MaxNum,"+"'0'"+" as HasUniversality")
                              .From("sms_productGoods A left join sms_material B on B.MaterialCode = A.GoodNo")
                              .AndWhere("B.IsEnable ", "true").AndWhere("B.Deleted ", "0").AndWhere("A.deleted ", "0")//删除标记为0
                              .AndWhere("B.ReplaceCode", "(B.ReplaceCode='' or B.ReplaceCode is null)", p => Cp.SQL(p))
                              .AndWhere("A.equipmenttype", "990")
                              .AndWhere("A.BillNo", BillNo);


                            var products = new sms_productService().GetDynamicList(i);

                            List<object> goodNoList = new List<object>();
                            // When no component rows are found, goodNoList stays empty, but the
                            // product summary is still added.
                            if (products.Count > 0)
                            {
                                foreach (dynamic tempp in products)
                                {
                                    string GoodNo = tempp.GoodNo;        //查询到的产品编号

                                    // Any sms_UniversalProduct row whose BillNo equals the
                                    // component's GoodNo marks that component with HasUniversality
                                    // "1".
                                    List<sms_UniversalProduct> llist = new sms_UniversalProductService().GetModelList(ParamQuery.Instance().Select("RowId").AndWhere("BillNo", GoodNo));   //GoodNo，查询到的产品编号
                                    if (llist.Count > 0)
                                    {
                                        //给产品是否具有两种属性的字段进行赋值
                                        tempp.HasUniversality = "1";
                                    }
                                    // The component price goes through the same int conversion as
                                    // the product price, with 0 kept on zero or overflow.
                                    int _SalePrice1 = 0;
                                    if (tempp.SalePrice != 0)
                                    {
                                        try
                                        {
                                            _SalePrice1 = Convert.ToInt32(tempp.SalePrice);
                                        }
                                        catch (OverflowException)
                                        {

                                        }
                                    }

                                    // The component's numeric unit code is swapped for its
                                    // BasicUnit text, just as the product's unit was.
                                    if (!String.IsNullOrEmpty(tempp.Unit))
                                    {
                                        Regex reg1 = new Regex("^[0-9]*$");
                                        bool isNum1 = reg1.IsMatch(tempp.Unit);
                                        if (isNum1)
                                        {
                                            var sysCode1 = codeservice.GetModel(ParamQuery.Instance().Select("Code as value,Text as text")
                                             .AndWhere("CodeType", "BasicUnit").AndWhere("IsEnable", 1)
                                             .AndWhere("Code", tempp.Unit));
                                            tempp.Unit = sysCode1.Text;
                                        }
                                    }

                                    // LimitedTime goes through the same conversion, so a zero or
                                    // out-of-range value becomes 0.
                                    int _LimitedTime = 0;
                                    if (tempp.LimitedTime != 0)
                                    {
                                        try
                                        {
                                            _LimitedTime = Convert.ToInt32(tempp.LimitedTime);
                                        }
                                        catch (OverflowException)
                                        {

                                        }
                                    }

                                    // Each component entry carries the parent's BillNo and model;
                                    // Explodetail and the choose fields start empty, and
                                    // NewSalePrice starts equal to SalePrice.
                                    object tu = new
                                    {
                                        GoodNo = tempp.GoodNo,
                                        Name = tempp.Name,
                                        Catagory = tempp.Catagory,
                                        Explodetail = "",
                                        EquipmentType = tempp.EquipmentType,
                                        Unit = tempp.Unit,
                                        UsedType = tempp.UsedType,
                                        Model = tempp.Model,
                                        SalePrice = tempp.SalePrice,
                                        Num = tempp.Num,//用量
                                        chooseMaterialCode = "",
                                        chooseMaterialName = "",
                                        chooseMaterialNum = "",
                                        BillNo = BillNo,
                                        ProductModel = product.Model,
                                        LimitedTime = _LimitedTime,
                                        NewSalePrice = tempp.SalePrice
                                    };

                                    goodNoList.Add(tu);

                                }


                            }
                            // The summary reads the product's unit and Pic after they were
                            // rewritten above, and the anonymous property names become the JSON
                            // keys.
                            string billNo = BillNo;

                            string pcode = MaterialName;
                            object Classification = product.Catagory;
                            object sku = product.EquipmentType;

                            object unit = product.Unit, usedType = product.UsedType, model = product.Model;
                            object sale = product.SalePrice, pPic = product.Pic, insPic = product.InstructionsPic;
                            int num = Num;
                            var baomOrderInfo = new
                            {
                                billNo,
                                pcode,
                                Classification,
                                sku,
                                unit,
                                usedType,
                                model,
                                sale, pPic, insPic, num, goodNoList,
                                salePrice = product.SalePrice
                            };

                            list.Add(baomOrderInfo);
                            #endregion
                        }
                    }
                    else
                    {
                        continue;
                    }

                }
                // With mark set to 1, the collected list is serialized and sent as the success
                // response.
                int mark = 1;
                if (mark == 0)
                    APIUtility.AjaxFail("0", "方案生成失败！", HttpStatusCode.NotAcceptable, context);
                if (mark == 1)
                    APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功", context);

                #endregion
            }
            catch (Exception ex)
            {
                // The failure response carries the exception's full ToString text along with the
                // NotImplemented status.
                APIUtility.OLAjaxReturnInfo("", ex.ToString(), HttpStatusCode.NotImplemented, context, "0");
            }
        }
    }
}
