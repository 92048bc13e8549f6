#!/bin/bash
# Starts the page with ./start.sh, then tests its four jobs and the rules they rest on through nginx.
cd "$(dirname "$0")"
./start.sh > /dev/null || exit 1
U=http://127.0.0.1:8080/Base_FormConfig/SysFormExportTemple.aspx
D=src/FileUpload/Files/Excel/ExcelTemplate
q() { PGPASSWORD=sysbase psql -h localhost -U sysbase sysbase -qtAc "$1"; }
has() { grep -qF -- "$2" <<< "$1"; }
passed=0 failed=0
res() { if [ $? = 0 ]; then passed=$((passed + 1)); else failed=$((failed + 1)); echo "FAIL: $1"; fi; }
# post URL FILE[;filename=NAME]: a postback of Button1 uploading FILE, with the page's hidden fields
post() {
    local page args=() f
    page=$(curl -s "$1")
    for f in __VIEWSTATE __EVENTVALIDATION; do
        args+=(--form-string "$f=$(sed -n "s/.*id=\"$f\" value=\"\([^\"]*\)\".*/\1/p" <<< "$page")")
    done
    curl -s "$1" "${args[@]}" -F "Button1=上传" -F "FileUpload1=@$2"
}
q "delete from bscChildTables where iFormID in ('t1', 't2', 't3'); delete from bscDataBill where iFormID in ('t1', 't2', 't3');
insert into bscDataBill (iFormID, sBillType, sExcelTemplate) values ('t1', '单据一', 'a.xlsx'), ('t2', '单据二', ''), ('t3', '单据三', '');
insert into bscChildTables (iFormID, sTableName, sExcelTemplate) values ('t1', 'c1', 'b.xls'), ('t2', 'c2', ''), ('t3', 'c3', 'c.xlsx');"
mkdir -p "$D" && rm -f "$D/new.xlsx" "$D/bad.txt" && touch "$D/a.xlsx" "$D/c.xlsx"
f=$(mktemp --suffix=.xlsx)

has "$(curl -s "$U?iFormID=t1")" '<span id="Label1">a.xlsx</span>'; res "J1 a form's template is shown"
has "$(curl -s "$U?iFormID=t1&isDetail=1&tableName=c1")" '<span id="Label1">b.xls</span>'; res "J2 a child table's template is shown"
has "$(curl -s "$U?iFormID=t2")" '<span id="Label1">尚未上传模板</span>'; res "an empty template shows 尚未上传模板"
has "$(curl -s "$U?iFormID=t9")" '请保存后再进入此页面！'; res "an unknown form asks to save first"

r=$(post "$U?iFormID=t2" "$f;filename=new.xlsx")
has "$r" "alert('上传成功！')" && has "$r" '<span id="Label1">new.xlsx</span>' && [ -f "$D/new.xlsx" ] \
    && [ "$(q "select sExcelTemplate from bscDataBill where iFormID='t2'")" = new.xlsx ]; res "J3 an upload saves the file and writes the form's row"
has "$(post "$U?iFormID=t2" "$f;filename=bad.txt")" 'alert("文件格式不正确！")' && [ ! -e "$D/bad.txt" ]; res "a file that is not .xls/.xlsx is refused and not saved"
r=$(post "$U?iFormID=t2&isDetail=1&tableName=c2" "$f;filename=o'k.xls")
has "$r" "<span id=\"Label1\">o'k.xls</span>" && [ "$(q "select sExcelTemplate from bscChildTables where iFormID='t2' and sTableName='c2'")" = "o'k.xls" ] \
    && [ "$(q "select sExcelTemplate from bscDataBill where iFormID='t2'")" = new.xlsx ]; res "an upload with isDetail=1 writes only the child table's row, quote and all"
has "$(post "$U?iFormID=t2" "$f;filename=$(printf 'x%.0s' {1..200}).xlsx")" '更新数据库时出错：'; res "a name too long for the column alerts the database error"

has "$(curl -s "$U?otype=checkExists&filename=a.xlsx&iFormID=t2")" '{"success":false,"message":"表单【单据一】表单号【t1】"}'; res "J4 checkExists names the other form using the file"
has "$(curl -s "$U?otype=checkExists" -d filename=c.xlsx -d iFormID=t2 -d tableName=c2)" '"message":"表单【单据三】表单号【t3】子表【c3】"'; res "checkExists names another form's child table"
has "$(curl -s "$U?otype=checkExists&filename=none.xlsx&iFormID=t2")" '{"success":true'; res "checkExists answers success true for a file not on disk"

rm -f "$f"
echo "$passed passed, $failed failed"
[ $failed = 0 ]
